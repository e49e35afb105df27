/*
 * Handles one incoming ClientServerRequest by its Command string. Record commands turn the JSON in
 * Data into the matching model and save it through App.Engine.SaveDataAsync. On a field processor
 * only, the handler then logs a confirmation, passes the save result to App.Engine.LiveSyncClient
 * and sends a Respond request through SendRequest. Hub processors also accept live-sync
 * registration and removal, and any processor answers the file-listing, file-data, PDF and Respond
 * handshake commands. The shared App.Engine role flags choose each branch. Every exception is
 * caught at the end and printed only to the console, so callers never see a failure.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Linq;
using PrinoVex.Exceptions;
using PrinoVex.Models;
using Newtonsoft.Json;
using PrinoVex.Classes;
using SQLite;
using System.IO.Compression;
using CommunityToolkit.Mvvm.Messaging;
using System.Threading.Channels;
using System.Data.SqlTypes;
using PrinoVex.Communication.Models;
using System.Reflection.Metadata;
using System.ComponentModel.Design;
using static PrinoVex.OtherDataSyncServer;
using System.Transactions;
using static PrinoVex.FieldSyncServer;
using Microsoft.Maui.Controls;
using PrinoVex.Database.Attributes;
using PrinoVex.Database.Models;
using System.Runtime.Versioning;
using System.Data.Common;
using System.Data;
using System.Net.NetworkInformation;


namespace PrinoVex.Communication
{
    /// <summary>
    /// Only the request handler of this class appears here. Every reply it produces goes out
    /// through this.SendRequest, which is awaited and returns an int id.
    /// </summary>
    internal class LiveSyncServer
    {
        /// <summary>
        /// The returned Task always completes normally, because the two catch blocks absorb every
        /// exception, so an awaiting caller cannot tell whether a save or reply failed. One call
        /// handles exactly one request. It may send no reply, one reply, or, for the array
        /// commands, one reply per element.
        /// </summary>
        private async Task HandleClientCommand(ClientServerRequest request)
        {
            string command = string.Empty;
            try
            {
                // A null request throws NullReferenceException when Command is read. The general
                // catch absorbs it and nothing is saved or sent.
                command = request.Command;
                // Switching on a string requires every SocketTransferType label to be a
                // compile-time string constant. A null or unmatched Command falls through to
                // default, which throws into the general catch.
                switch (command)
                {
                    // Single-record case: Data must hold one AmmunitionCategories object, not an
                    // array. A JSON array here makes Newtonsoft throw a serialization exception,
                    // which ends the method in the general catch without saving anything.
                    case SocketTransferType.AmmunitionCategories:
                        {
                            // A null Data string makes DeserializeObject throw
                            // ArgumentNullException, and malformed JSON throws a JsonException;
                            // both are caught below. A JSON literal null yields null, and the case
                            // then ends silently.
                            var data = JsonConvert.DeserializeObject<AmmunitionCategories>(request.Data);

                            if (data != null)
                            {
                                // The save is awaited before any text is built, so a failing save
                                // throws past the logging, the forward to the live-sync client and
                                // the reply, and nothing is acknowledged. The tuple it returns is
                                // kept for the field-processor branch.
                                var result = await App.Engine.SaveDataAsync(data, null);
                                // The confirmation names the record by RowGuid and the day of its
                                // last change. The same text is written to the log and sent back
                                // as Info, so both sides see identical wording.
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                // Guid.ToString() with no format gives the 36-character hyphenated
                                // form, so the confirmation can be matched against the peer's
                                // record by plain text.
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                // yyyyMMdd yields eight digits with no time of day. Two changes to
                                // the same record on one day therefore produce identical
                                // confirmations.
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                // Hub processors accept the record without logging or replying.
                                // Because the second test is else-if, a process with neither role
                                // flag set also stays silent after saving.
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    // Logging comes before the forward and the reply, so the log
                                    // holds the confirmation even when a later step throws.
                                    Log.Info(sb.ToString());
                                    // A new request object carries the reply: Command is Respond
                                    // and Info holds the confirmation, while Data stays unset. The
                                    // peer's Respond handler therefore logs the Info text.
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    // Both items of the tuple returned by SaveDataAsync are handed
                                    // to the live-sync client before the reply goes out. If this
                                    // call throws, the record stays saved and logged, but the peer
                                    // receives no acknowledgement.
                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    // The handler awaits SendRequest, so this call does not finish
                                    // until the reply task completes. The returned id is kept only
                                    // in a local.
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Same save, log, forward and reply sequence as the previous case. The only
                    // difference is that SaveDataAsync receives the record alone, with no explicit
                    // null second argument.
                    case SocketTransferType.Ammunition:
                        {
                            // Data must be one Ammunition object. RowGuid and LastChangeDate go
                            // into the confirmation exactly as deserialized, without any check.
                            var data = JsonConvert.DeserializeObject<Ammunition>(request.Data);
                            if (data != null)
                            {
                                // This single-argument call is shared by Target and by the three
                                // history arrays below.
                                var result = await App.Engine.SaveDataAsync(data);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                // The role test runs after the save, so the record is stored on
                                // any processor whatever its role.
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Target is handled like Ammunition, with the single-argument save and a
                    // per-record confirmation on field processors.
                    case SocketTransferType.Target:
                        {
                            var data = JsonConvert.DeserializeObject<Target>(request.Data);
                            if (data != null)
                            {
                                // A failure here throws before the confirmation is built, so no
                                // partial reply is sent for a Target.
                                var result = await App.Engine.SaveDataAsync(data);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Array case: Data must be a JSON array. Each element is saved, logged and
                    // acknowledged on its own, so an array of n items yields n Respond requests on
                    // a field processor. An empty array saves nothing and sends nothing.
                    case SocketTransferType.WalletTransactionHistory:
                        {
                            // A single object instead of an array makes Newtonsoft throw, which
                            // ends the method before any element is saved.
                            var data = JsonConvert.DeserializeObject<WalletTransactionHistory[]>(request.Data);
                            if (data != null)
                            {
                                // Elements are processed one after another in array order, each
                                // fully awaited. If the second of three fails, the first is
                                // already stored and acknowledged, the third is never processed,
                                // and the exception ends the method in the general catch.
                                foreach (var item in data)
                                {
                                    var result = await App.Engine.SaveDataAsync(item);
                                    StringBuilder sb = new StringBuilder();
                                    sb.Append("Succesfully updated / added: ");
                                    sb.Append(item.RowGuid.ToString());
                                    sb.Append(" ( change date: ");
                                    // Each element gets its own confirmation carrying its own
                                    // RowGuid and change day. The peer therefore receives one Info
                                    // line per element rather than a summary.
                                    sb.Append(item.LastChangeDate.ToString("yyyyMMdd"));
                                    sb.Append(")");
                                    if (App.Engine.IsHubProcessor)
                                    {
                                        //Do nothing
                                    }
                                    else if (App.Engine.IsFieldProcessor)
                                    {
                                        Log.Info(sb.ToString());
                                        var client = new ClientServerRequest();
                                        client.Command = SocketTransferType.Respond;
                                        client.Info = sb.ToString();

                                        App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                        // The reply is awaited inside the loop, so the next
                                        // element is not saved until this element's
                                        // acknowledgement has been sent.
                                        int id = await this.SendRequest(client);
                                    }
                                }
                            }
                        }
                        break;
                    // Second array case, with the same per-element save, confirmation, forward and
                    // reply as the wallet transaction history.
                    case SocketTransferType.SalesDataHistory:
                        {
                            var data = JsonConvert.DeserializeObject<SalesDataHistory[]>(request.Data);
                            if (data != null)
                            {
                                // Elements are saved in the order the peer sent them, so the order
                                // in the JSON determines which items survive if one in the middle
                                // fails.
                                foreach (var item in data)
                                {
                                    var result = await App.Engine.SaveDataAsync(item);
                                    StringBuilder sb = new StringBuilder();
                                    sb.Append("Succesfully updated / added: ");
                                    sb.Append(item.RowGuid.ToString());
                                    sb.Append(" ( change date: ");
                                    sb.Append(item.LastChangeDate.ToString("yyyyMMdd"));
                                    sb.Append(")");
                                    if (App.Engine.IsHubProcessor)
                                    {
                                        //Do nothing
                                    }
                                    else if (App.Engine.IsFieldProcessor)
                                    {
                                        Log.Info(sb.ToString());
                                        var client = new ClientServerRequest();
                                        client.Command = SocketTransferType.Respond;
                                        client.Info = sb.ToString();

                                        App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                        int id = await this.SendRequest(client);
                                    }
                                }
                            }
                        }
                        break;
                    // Third array case. A failing element stops the loop and keeps the elements
                    // handled before it.
                    case SocketTransferType.AttendanceHistory:
                        {
                            var data = JsonConvert.DeserializeObject<AttendanceHistory[]>(request.Data);
                            if (data != null)
                            {
                                foreach (var item in data)
                                {
                                    // Like the other arrays, each element uses the single-argument
                                    // save rather than the explicit null form.
                                    var result = await App.Engine.SaveDataAsync(item);
                                    StringBuilder sb = new StringBuilder();
                                    sb.Append("Succesfully updated / added: ");
                                    sb.Append(item.RowGuid.ToString());
                                    sb.Append(" ( change date: ");
                                    sb.Append(item.LastChangeDate.ToString("yyyyMMdd"));
                                    sb.Append(")");
                                    if (App.Engine.IsHubProcessor)
                                    {
                                        //Do nothing
                                    }
                                    else if (App.Engine.IsFieldProcessor)
                                    {
                                        Log.Info(sb.ToString());
                                        var client = new ClientServerRequest();
                                        client.Command = SocketTransferType.Respond;
                                        client.Info = sb.ToString();


                                        // The live-sync client receives each element's result
                                        // separately, just before that element's reply.
                                        App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                        int id = await this.SendRequest(client);
                                    }
                                }
                            }
                        }
                        break;
                    // From here on, the single-object cases pass an explicit null as the second
                    // SaveDataAsync argument, as AmmunitionCategories does, and share its
                    // confirmation and reply steps.
                    case SocketTransferType.CaliberTypes:
                        {
                            // Data holds one CaliberTypes object. A JSON null skips saving and
                            // replying.
                            var data = JsonConvert.DeserializeObject<CaliberTypes>(request.Data);

                            if (data != null)
                            {
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Single WeaponTypes object. With Newtonsoft's default settings, JSON
                    // properties the model does not declare are ignored rather than causing a
                    // failure.
                    case SocketTransferType.WeaponTypes:
                        {
                            var data = JsonConvert.DeserializeObject<WeaponTypes>(request.Data);

                            if (data != null)
                            {
                                // The awaited save must succeed before the field processor
                                // forwards the result or replies.
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Single AttendanceStatusType object, handled with the same save, confirmation
                    // and role-dependent reply.
                    case SocketTransferType.AttendanceStatusType:
                        {
                            var data = JsonConvert.DeserializeObject<AttendanceStatusType>(request.Data);

                            if (data != null)
                            {
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Single MemberCategories object. The hub stores it silently, and a field
                    // processor also forwards and acknowledges it.
                    case SocketTransferType.MemberCategories:
                        {
                            var data = JsonConvert.DeserializeObject<MemberCategories>(request.Data);

                            if (data != null)
                            {
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Single UserRoles object. As in every record case, a deserialization failure
                    // ends the whole method, not just this case.
                    case SocketTransferType.UserRoles:
                        {
                            var data = JsonConvert.DeserializeObject<UserRoles>(request.Data);

                            if (data != null)
                            {
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Single CanteenItems object, saved with the explicit null second argument.
                    case SocketTransferType.CanteenItems:
                        {
                            var data = JsonConvert.DeserializeObject<CanteenItems>(request.Data);

                            if (data != null)
                            {
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Single IntroduceeRegister object, confirmed by RowGuid and change day like
                    // the others.
                    case SocketTransferType.IntroduceeRegister:
                        {
                            var data = JsonConvert.DeserializeObject<IntroduceeRegister>(request.Data);

                            if (data != null)
                            {
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Although its type name ends in Response, this payload is saved as a record.
                    // It must expose RowGuid and LastChangeDate for the confirmation lines to
                    // compile.
                    case SocketTransferType.SaveWeaponHandoutHistoryResponse:
                        {
                            var data = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse>(request.Data);

                            if (data != null)
                            {
                               // The save result feeds the live-sync client exactly as in the
                               // other record cases.
                               var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Single SytarexTypes object, handled by the common record sequence.
                    case SocketTransferType.SytarexTypes:
                        {
                            var data = JsonConvert.DeserializeObject<SytarexTypes>(request.Data);

                            if (data != null)
                            {
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Single SytarexResults object. A hub stores it silently and a field processor
                    // replies.
                    case SocketTransferType.SytarexResults:
                        {
                            var data = JsonConvert.DeserializeObject<SytarexResults>(request.Data);

                            if (data != null)
                            {
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Single SytarexCards object, handled by the common record sequence.
                    case SocketTransferType.SytarexCards:
                        {
                            var data = JsonConvert.DeserializeObject<SytarexCards>(request.Data);

                            if (data != null)
                            {
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Single UserTagTypes object, saved with the explicit null second argument.
                    case SocketTransferType.UserTagTypes:
                        {
                            var data = JsonConvert.DeserializeObject<UserTagTypes>(request.Data);

                            if (data != null)
                            {
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Single UserTags object. One record per request, so tagging many users means
                    // many requests.
                    case SocketTransferType.UserTags:
                        {
                            var data = JsonConvert.DeserializeObject<UserTags>(request.Data);

                            if (data != null)
                            {
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // The command name is plural, but the payload is a single Setting object, not
                    // an array. An array here would throw during deserialization.
                    case SocketTransferType.Settings:
                        {
                            var data = JsonConvert.DeserializeObject<Setting>(request.Data);

                            if (data != null)
                            {
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Single UserSettings object, confirmed and, on a field processor, forwarded
                    // and acknowledged.
                    case SocketTransferType.UserSettings:
                        {
                            var data = JsonConvert.DeserializeObject<UserSettings>(request.Data);

                            if (data != null)
                            {
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Single WeaponCategory object, handled by the common record sequence.
                    case SocketTransferType.WeaponCategory:
                        {
                            var data = JsonConvert.DeserializeObject<WeaponCategory>(request.Data);

                            if (data != null)
                            {
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Single Caliber object, distinct from the CaliberTypes case above, which
                    // deserializes a different model.
                    case SocketTransferType.Caliber:
                        {
                            var data = JsonConvert.DeserializeObject<Caliber>(request.Data);

                            if (data != null)
                            {
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Like the weapon handout case, a payload whose type name ends in Response is
                    // stored as a record here.
                    case SocketTransferType.SaveWeaponResponse:
                        {
                            var data = JsonConvert.DeserializeObject<SaveWeaponResponse>(request.Data);

                            if (data != null)
                            {
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Wallet records arrive one per request, unlike WalletTransactionHistory,
                    // which is always an array.
                    case SocketTransferType.Wallet:
                        {
                            var data = JsonConvert.DeserializeObject<Wallet>(request.Data);

                            if (data != null)
                            {
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Single ShooterDataModel object. Its confirmation relies on the model
                    // carrying RowGuid and LastChangeDate.
                    case SocketTransferType.ShooterDataModel:
                        {
                            var data = JsonConvert.DeserializeObject<ShooterDataModel>(request.Data);

                            if (data != null)
                            {
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Single Attendance object, unlike AttendanceHistory above, which arrives as
                    // an array and is acknowledged per element.
                    case SocketTransferType.Attendance:
                        {
                            var data = JsonConvert.DeserializeObject<Attendance>(request.Data);

                            if (data != null)
                            {
                                var result = await App.Engine.SaveDataAsync(data, null);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Succesfully updated / added: ");
                                sb.Append(data.RowGuid.ToString());
                                sb.Append(" ( change date: ");
                                sb.Append(data.LastChangeDate.ToString("yyyyMMdd"));
                                sb.Append(")");
                                if (App.Engine.IsHubProcessor)
                                {
                                    //Do nothing
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    Log.Info(sb.ToString());
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = sb.ToString();

                                    App.Engine.LiveSyncClient.UpdateDataFromServer(result.Item1, result.Item2);
                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // Registration case that only a hub processor acts on. The hub adds the
                    // sender's name and endpoint to its live-sync list. A field processor refuses
                    // by throwing, and a process with neither role ignores the request.
                    case SocketTransferType.SetRequestLiveSync:
                        {
                            // The payload supplies Name, RemoteIp and RemotePort. The endpoint
                            // therefore comes from the JSON, not from request.ClientIp or
                            // ClientPort.
                            var data = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(request.Data);

                            if (data != null)
                            {
                                
                                if (App.Engine.IsHubProcessor)
                                {
                                    // The database password is fetched and passed on every call.
                                    // The bool result only changes the log text: no reply is sent
                                    // to the requester either way.
                                    bool result = await App.Engine.DataSyncserver.AddClientForLiveSync(App.Engine.GetDatabasePassword(), data.Name, data.RemoteIp, data.RemotePort);
                                    StringBuilder sb = new StringBuilder();
                                    sb.Append("From Hub processor: Name: ");
                                    sb.Append(data.Name);
                                    sb.Append(" IpAddress: ");
                                    // RemoteIp and RemotePort are joined with a colon. A null
                                    // RemoteIp becomes an empty string in the concatenation.
                                    sb.Append(data.RemoteIp + ":" + data.RemotePort.ToString());
                                    sb.Append(" Add for livesync: ");
                                    sb.Append(result==true ? "OK" : "Failed");
                                    Log.Info(sb.ToString());
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    // This exception never leaves the method. The general catch
                                    // prints it to the console, so the requesting peer receives
                                    // nothing.
                                    throw new Exception("Cannot insert client on a field processor");
                                }
                            }
                        }
                      break;
                    // Removal mirrors registration: same payload type, same role checks, same
                    // logging, but the hub removes the endpoint instead of adding it.
                    case SocketTransferType.RemoveclientFromLiveSync:
                        {
                            var data = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(request.Data);

                            if (data != null)
                            {

                                if (App.Engine.IsHubProcessor)
                                {
                                    // The call takes the same password, name, ip and port set as
                                    // registration. Its bool again only shapes the log line.
                                    bool result = await App.Engine.DataSyncserver.RemoveClientFromLiveSync(App.Engine.GetDatabasePassword(), data.Name, data.RemoteIp, data.RemotePort);
                                    StringBuilder sb = new StringBuilder();
                                    sb.Append("From Hub processor: Name: ");
                                    sb.Append(data.Name);
                                    sb.Append(" IpAddress: ");
                                    sb.Append(data.RemoteIp + ":" + data.RemotePort.ToString());
                                    sb.Append(" Add for livesync: ");
                                    sb.Append(result == true ? "OK" : "Failed");
                                    Log.Info(sb.ToString());
                                }
                                else if (App.Engine.IsFieldProcessor)
                                {
                                    // As with registration, the refusal ends in the console output
                                    // of the general catch, not in a reply.
                                    throw new Exception("Cannot remove client on a field processor");
                                }
                            }
                        }
                        break;
                    // The argument comes from request.ResponseInfo rather than Data, and the
                    // result goes back in ResponseInfo of a Respond request. No role check
                    // applies, so any processor answers.
                    case SocketTransferType.GetPdfResult:
                        {
                            // ResponseInfo is passed unchecked, so a null or empty value is
                            // handled only inside GetPdfResult.
                            var result = await App.Engine.SocketFilesSendData.GetPdfResult(request.ResponseInfo);
                            var client = new ClientServerRequest();
                            client.Command = SocketTransferType.Respond;
                            client.ResponseInfo = result;

                            int id = await this.SendRequest(client);
                        }
                        break;
                    // The peer sends a list of files with creation times. The reply lists the
                    // entries that are absent from the local file database or whose stored
                    // LastChangeDate is older than their CreationDate.
                    case SocketTransferType.DatabaseFileListing:
                        {
                            // Null or empty Data skips the case, and the peer gets no reply.
                            if (!string.IsNullOrEmpty(request.Data))
                            {
                                // A JSON null makes schema null, and the case ends without a
                                // reply.
                                DataAdministrationSchema.DBFile[] schema = JsonConvert.DeserializeObject<DataAdministrationSchema.DBFile[]>(request.Data);

                                if (schema != null)
                                {
                                    // A file database context is created and migrated on every
                                    // listing request. fileContext and localDbContext refer to the
                                    // same object.
                                    var fileContext = App.Engine.FileSyncServer.CreateAndMigrateFileDBContext();

                                    var localDbContext = fileContext;

                                    // Only the names are gathered first, so the database query can
                                    // filter by them with Contains and return only rows the peer
                                    // asked about.
                                    var fileNames = schema.Select(e => e.FileName).ToList();

                                    // Matching rows are projected to name and LastChangeDate and
                                    // keyed by FileName. ToDictionary throws ArgumentException if
                                    // two rows share a name, which ends the case without a reply.
                                    var filesWithinDB = localDbContext.Context.DBFile.Where(e => fileNames.Contains(e.FileName)).Select(e => new PrinoVex.Database.Models.DBFile
                                    {
                                        FileName = e.FileName,
                                        LastChangeDate = e.LastChangeDate
                                    }).ToDictionary(s => s.FileName);

                                    // An entry is returned unless a stored file with the same name
                                    // changed at or after its CreationDate. Example: peer lists
                                    // a.db created at 10:00 and b.db created at 12:00, and both
                                    // are stored here with change time 11:00. Then a.db is dropped
                                    // because 11:00 is not earlier than 10:00, and b.db is
                                    // returned because 11:00 is earlier than 12:00.
                                    var filesToReturn = schema.Where(schemaEntry => !filesWithinDB.Any(dbEntry => dbEntry.Key == schemaEntry.FileName && dbEntry.Value.LastChangeDate >= schemaEntry.CreationDate)).ToArray();

                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    // An empty result serializes to [], which is still sent, so
                                    // the peer gets an answer even when nothing is needed.
                                    client.Data = JsonConvert.SerializeObject(filesToReturn);

                                    int id = await this.SendRequest(client);
                                }
                            }
                        }
                        break;
                    // The payload is written through OtherDataSyncServer, using a context created
                    // and migrated for this request. No reply or log entry follows.
                    case SocketTransferType.DatabaseFileData:
                        {
                            if (!string.IsNullOrEmpty(request.Data))
                            {
                                //Expects base64 and archived content

                                using (var otherdb = App.Engine.OtherDataSyncServer.CreateAndMigrateDBContext())
                                {
                                    // The call is not awaited. The using block disposes the
                                    // context as soon as WriteToFile returns.
                                    App.Engine.OtherDataSyncServer.WriteToFile(otherdb, request.Data);
                                }
                            }
                        }
                        break;
                    // The raw payload goes to FieldSyncServer.WriteToFile and its bool is awaited.
                    // True adds a log line, false leaves no trace, and no reply is sent either
                    // way.
                    case SocketTransferType.PegaFileData:
                        {
                            if (!string.IsNullOrEmpty(request.Data))
                            {
                                //Expects base64 and archived content
                                 bool result = await App.Engine.FieldSyncServer.WriteToFile(request.Data);                                

                                 // Any exception from WriteToFile bypasses this check and ends in
                                 // the general catch.
                                 if (result == true)
                                {
                                    Log.Info("Processed PEGA File data");
                                }
                            }
                        }
                        break;
                    // Handles replies and status notices from peers. Every non-empty Info is
                    // logged with the sender's endpoint, and only a startup notice from a peer on
                    // the same platform triggers an answer.
                    case SocketTransferType.Respond:
                        {
                            // Respond requests with null or empty Info, such as listing or PDF
                            // answers that carry Data or ResponseInfo, are accepted silently.
                            if (!string.IsNullOrEmpty(request.Info))
                            {
                                // ClientIp and ClientPort are concatenated as they arrive. A null
                                // part becomes an empty string.
                                string message = "Received from : " + request.ClientIp + ":" + request.ClientPort + " --> " + request.Info;
                                OperatingSystem osInfo = Environment.OSVersion;

                                // Get the platform string (e.g., "Windows", "Unix", "MacOSX")
                                PlatformID os = osInfo.Platform;

                                // PlatformID formats as its enum name; .NET reports Unix on Linux
                                // and Android, so envinfo there reads Host running on :: Unix. The
                                // peer's Info must contain exactly this text.
                                string envinfo = $"Host running on :: {os}";
                                Log.Info(message, false);

                                // Both substrings must be present. A startup notice from a peer
                                // whose reported platform text differs from this host's is logged
                                // but not answered.
                                if (request.Info.Contains("Reached OnCreate") == true && request.Info.Contains(envinfo) == true)
                                {
                                    string subsystemInfo = "(PEGA IoT module activated on this field processor)";
                                    // Info is split on every dot, and the second piece is read as
                                    // an integer. Example: for Info beginning Reached OnCreate.29.
                                    // the piece is 29, and a required value of 30 selects the
                                    // not-activated text. With fewer than two pieces the activated
                                    // text stays.
                                    var specificVersion = request.Info.Split('.');
                                    if (specificVersion.Length >= 2)
                                    {
                                        // int.Parse accepts surrounding spaces but throws on any
                                        // other non-numeric piece. The general catch then absorbs
                                        // it and no answer is sent. Values equal to or above
                                        // PegaServiceRequiredAppVersion keep the activated text.
                                        if (int.Parse(specificVersion[1]) < App.PegaServiceRequiredAppVersion)
                                        {
                                            subsystemInfo = "(PEGA IoT module NOT activated on this field processor because required Android API level is: " + App.AndroidRequiredAppVersion + ")";
                                        }
                                    }

                                    // GetLibraries returns a tuple of at least four items, all of
                                    // which are appended to the answer in order.
                                    var libInformation = App.Engine.OtherDataSyncServer.GetLibraries();

                                    StringBuilder sb = new StringBuilder();

                                    // In this regular string literal each escaped pair is a
                                    // backslash followed by n, not a line break. The answer
                                    // therefore carries those two characters between the subsystem
                                    // line and the four library entries.
                                    sb.Append(" \\n " + subsystemInfo + " \\n " + libInformation.Item1 + " \\n " + libInformation.Item2 + " \\n " + libInformation.Item3 + " \\n " + libInformation.Item4);

                                    string s = sb.ToString();

                                   

                                    // The answer is a Respond request whose Info has no Reached
                                    // OnCreate text, so it does not trigger this handshake again
                                    // on a peer running the same handler.
                                    var client = new ClientServerRequest();
                                    client.Command = SocketTransferType.Respond;
                                    client.Info = s;

                                    // The answer goes out before field processors initialize
                                    // libraries. An exception from InitializeLibraries cannot stop
                                    // the answer, but a failed send skips the initialization.
                                    int id = await this.SendRequest(client);


                                    // Hub processors answer but never initialize libraries here.
                                    // Null is the only argument this handler ever passes.
                                    if (App.Engine.IsFieldProcessor)
                                    {
                                        App.Engine.FieldSyncServer.InitializeLibraries(null);                                        
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        {
                            // Unknown commands throw here into the general catch and are only
                            // printed, so the sender gets no reply. The SocketException catch must
                            // precede the general one, because C# rejects a catch clause placed
                            // after one that already handles its base type.
                            throw new Exception("Clientserver");
                        }
                }
            }
            catch (System.Net.Sockets.SocketException sex)
            {
                //Do not log this message
                Console.WriteLine(sex.ToString());
            }
            catch (Exception ex)
            {
                //Do not log this message
                Console.WriteLine(ex.ToString());
            }
        }

        
    }
}
