/*
 * Tracks hosts heard through DNS announcements, manages delta-sync connections to servers, and
 * passes data changes on to connected clients for the CommunicationManager. Each announcement
 * resets the delay trigger, then refreshes or adds an entry in _HostAddresses under
 * _HostAddressesLock. ConnectDeltaSync settles older entries for an endpoint, adds a
 * ServerClientStatusModel to _SyncServerConnections and starts a background loop that polls until
 * that entry leaves the list or becomes Connected. Other methods set Abort, Reconnect or
 * Disconnected on the shared entry or remove it, and removal ends the loop. Change notifications
 * go to every registered LiveSync or payment-processor client under
 * _LiveSyncClientConnectionsLock, while mobile announcers have their own list and lock.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Discovery;
using PrinoVex.Helpers;
using PrinoVex.Helpers.Enums;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Diagnostics;
using System.Net;
using System.Text.Json;

namespace PrinoVex.Communication
{
    internal partial class CommunicationManager
    {
        /// <summary>
        /// Each announcement first restarts the delay trigger and then refreshes the matching host
        /// entry. A response is stored as a new host only when no entry matches on client IP, local
        /// IP and message type, so a host heard on a second message type gets a second entry.
        /// </summary>
        public void HostAnnounceMessage(BrivevioDnsServerResponse host)
        {
            UpdateCounters();

            //  Update or add the current hostaddress received by the DnsReader
            if (UpdateHostAddress(host) == false)
            {
                _Log.LogDebug("(_hostAddresses.Add) New host detected: {hostName} - IP: {ip} - Port: {port} - MessageType: {messageType}",
                    host.HostName, host.ClientIP, host.Port, host.MessageType);
                AddHostAddress(host);
            }
        }

        /// <summary>
        /// Finds the first connection whose server IP equals the requester's local IP; the port is
        /// not compared. First throws InvalidOperationException when nothing matches, otherwise the
        /// method always returns true.
        /// </summary>
        public bool CloseSyncServerConnection(ClientServerRequest host)
        {
            _Log.LogDebug("Close connection request received from: {ip} for message type: {messageType}. Closing the connection.",
                host.LocalIP, host.MessageType);

            RemoveSyncServerConnection(_SyncServerConnections.First(x => x.ServerIP.Equals(host.LocalIP)));

            return true;
        }

        /// <summary>
        /// Settles every existing entry for the same IP and port before registering a new one.
        /// Connected entries are marked Abort, connecting ones Reconnect, retrying ones are left as
        /// they are, and any other status is removed. A new entry is always added afterwards. For
        /// example, a Connected entry for the same server stays in the list as Abort beside the new
        /// entry.
        /// </summary>
        public bool ConnectDeltaSync(string serverFingerprint, IPAddress serverIP, ushort port)
        {
            for (int i = 0; i < _SyncServerConnections.Count; ++i)
            {
                if (i >= _SyncServerConnections.Count)
                {
                    return false;
                }

                if (_SyncServerConnections[i].ServerIP.Equals(serverIP) && _SyncServerConnections[i].Port == port)
                {
                    switch (_SyncServerConnections[i].Status)
                    {

                        case SyncServerClientConnectStatus.Connected:
                            _SyncServerConnections[i].Status = SyncServerClientConnectStatus.Abort;
                            continue;
                        case SyncServerClientConnectStatus.Connecting:
                            _SyncServerConnections[i].Status = SyncServerClientConnectStatus.Reconnect;
                            continue;
                        case SyncServerClientConnectStatus.Retrying:
                            continue;
                        default:
                            // RemoveAt shifts later entries down one place. When the removed entry
                            // was the last one, the loop ends and the new entry is added below.
                            _SyncServerConnections.RemoveAt(i);
                            if (i >= _SyncServerConnections.Count)
                            {
                                break;
                            }
                            else
                            {
                                continue;
                            }
                    }
                }
            }

            // The entry is added before the task starts, so the loop's Contains check holds on its
            // first pass.
            ServerClientStatusModel serverClientStatusModel = new(serverIP, port);
            _SyncServerConnections.Add(serverClientStatusModel);

            // The task is not awaited: the method returns true at once, and exceptions thrown
            // inside the loop do not reach this caller.
            Task.Run(() => ConnectDeltaSyncAsync(serverClientStatusModel, serverFingerprint));
            return true;
        }

        /// <summary>
        /// Calls the role-specific CheckForEvent over and over until the entry leaves the list or
        /// its status becomes Connected. Payment processors use MolliePaymentSync; all other roles
        /// use TeamSyncClient.
        /// </summary>
        private async Task ConnectDeltaSyncAsync(ServerClientStatusModel serverClient, string serverFingerprint)
        {
            while (_SyncServerConnections.Contains(serverClient) && serverClient.Status != SyncServerClientConnectStatus.Connected)
            {
                if (App.Engine.IsPaymentProcessor) await MolliePaymentSync.CheckForEvent(serverClient).ConfigureAwait(false);
                else if (App.Engine.IsStandAlone)
                {
                    // In the standalone role a true result returns at once and skips the log and
                    // removal below, so the entry stays in the list. In the other roles the result
                    // is ignored and polling continues.
                    if (await TeamSyncClient.CheckForEvent(serverFingerprint, serverClient).ConfigureAwait(false)) return;
                }
                else await TeamSyncClient.CheckForEvent(serverFingerprint, serverClient).ConfigureAwait(false);
            }
            // Reached when the entry was removed elsewhere or became Connected. In the Connected
            // case the entry is now marked Disconnected and removed.
            _Log.LogDebug("Exiting connection for client: {serverIP}", serverClient.ServerIP);
            RemoveSyncServerConnection(serverClient);
        }

        /// <summary>
        /// An entry already gone is ignored, so repeated calls change nothing. The status is set
        /// before removal so code holding the same object sees Disconnected.
        /// </summary>
        public void RemoveSyncServerConnection(ServerClientStatusModel e)
        {
            if (_SyncServerConnections.Contains(e) == false) return;

            e.Status = SyncServerClientConnectStatus.Disconnected;
            _SyncServerConnections.Remove(e);
        }

        /// <summary>
        /// Marks only the first entry with that IP, whatever its port. With no match, the
        /// null-conditional assignment does nothing.
        /// </summary>
        public void DeltaSyncReconnect(IPAddress remoteIP)
        {
            _SyncServerConnections.FirstOrDefault(x => x.ServerIP.Equals(remoteIP))?.Status = SyncServerClientConnectStatus.Reconnect;
        }

        /// <summary>
        /// Only Stop and Pull are handled; any other message type falls through the switch with no
        /// effect.
        /// </summary>
        public void DeltaSyncMessageReceived(ClientServerRequest e)
        {
            switch (e.MessageType)
            {
                case DnsResponderAnnounce.eMessageType.Stop:
                    _Log.LogInformation("'Stop' received from: {localIP} for message type: {messageType}. Aborting the connection.",
                       e.LocalIP, e.MessageType);

                    // Aborts only the first connection whose server IP matches, ignoring the port;
                    // no match leaves the list untouched.
                    _SyncServerConnections.FirstOrDefault(x => x.ServerIP.Equals(e.LocalIP))?.Status = SyncServerClientConnectStatus.Abort;
                    break;
                case DnsResponderAnnounce.eMessageType.Pull:
                    _Log.LogInformation("'Pull' received from ServerIP {local} for message type: {messageType}. Starting client connection.",
                        e.LocalIP, e.MessageType);
                    // Pull is routed by role: payment processors go to MolliePaymentSync,
                    // standalone company servers to LiveSyncClient, and every other case to
                    // TeamSyncClient.
                    if (App.Engine.IsPaymentProcessor) MolliePaymentSync.Pull(e);
                    else if (App.Engine.IsStandAlone)
                    {
                        if (App.Engine.PersonelConfiguration.IsCompanyServer)
                        {
                            LiveSyncClient.Pull(e);
                            // This break leaves the switch, so TeamSyncClient.Pull is not called
                            // for a company server.
                            break;
                        }

                        TeamSyncClient.Pull(e);
                    }
                    else TeamSyncClient.Pull(e);
                    break;
            }
        }

        /// <summary>
        /// Update the host time-to-live(ttl) to MaxValue -> infinity
        /// </summary>
        /// <param name="host"></param>
        public void UpdateToLiveTime(BrivevioDnsServerResponse host)
        {
            // Restarts the delay trigger and refreshes a known host. Unlike HostAnnounceMessage,
            // an unknown host is not added, and the method ends the same way whichever branch
            // runs.
            UpdateCounters();

            if (UpdateHostAddress(host) == false)
            {
                return;
            }
        }

        /// <summary>
        /// Update the ListBlock with the current Host details
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        private bool UpdateHostAddress(BrivevioDnsServerResponse host)
        {
            // Matching compares client IP, local IP and message type only. A response with a new
            // port or host name therefore updates an existing entry, which keeps its old port and
            // name.
            _HostAddressesLock.WaitOne();

            foreach (var hostAddress in _HostAddresses)
            {
                if (hostAddress.ClientIP.Equals(host.ClientIP)
                    && hostAddress.LocalIP.Equals(host.LocalIP)
                    && hostAddress.MessageType == host.MessageType)
                {
                    //  The host is found in the HostAddressesList - Update the UTC last seen
                    hostAddress.LastSeen = host.LastSeen;
                    hostAddress.Status  = BrivevioDnsServerStatus.Visible;

                    // Release must run on every return path; a path that skipped it would block
                    // every later caller waiting on the lock.
                    _HostAddressesLock.Release();

                    return true;
                }
            }

            _HostAddressesLock.Release();

            return false;
        }

        /// <summary>
        /// Add a DNS Host to the list of HostAddresses and invoke the delegate in order to update the hostlisting
        /// </summary>
        /// <param name="host"></param>
        private bool AddHostAddress(BrivevioDnsServerResponse host)
        {
            // No duplicate check is made here; HostAnnounceMessage calls it only after
            // UpdateHostAddress found no match.
            _HostAddressesLock.WaitOne();

            _HostAddresses.Add(host);
            _HostAddressesLock.Release();

            return true;
        }

        private bool ReplyToClosingRequest(BrivevioDnsServerResponse host)
        {
            _Log.LogInformation("Remote Host {hostname}: Reply received for terminating the connection",
                host.LocalIP);

            TerminateClientConnection(host);

            return true;
        }

        /// <summary>
        /// Marks the first connection with the host's local IP as Disconnected but, unlike
        /// RemoveSyncServerConnection, leaves it in the list. First throws
        /// InvalidOperationException when nothing matches.
        /// </summary>
        private void TerminateClientConnection(BrivevioDnsServerResponse host)
        {
            _SyncServerConnections.First(x => x.ServerIP.Equals(host.LocalIP)).Status = SyncServerClientConnectStatus.Disconnected;
        }

        /// <summary>
        /// Start the MulticastService for listening of announcements
        /// </summary>
        /// <param name="udpPort">The port used for sending and reciving UDP datagrams</param>
        /// <param name="hostName">The hostname announced on the network</param>
        public void StartMulticastService(ushort udpPort, string hostName, DateTime autoDestroyLifeItemTime)
        {
            // Guards against a second start: when the delay trigger is still alive, the call only
            // logs a warning and returns.
            if (_TriggerOnDelayCompleted?.IsAlive() == true)
            {
                _Log.LogWarning("The trigger is already alive. Will not start a new one.");
                return;
            }
        }

        /// <summary>
        /// Stop the MulticastService Link-Layer updatelisnter
        /// </summary>
        public void StopMulticastService()
        {
            // Cancel is called without a null check, so the trigger must exist when stopping.
            _TriggerOnDelayCompleted.Cancel();

            PurgeAll();

            if (_BrivevioDnsResponder == null)
            {
                _Log.LogWarning("Dns responder is null. Cannot stop.");
            }
            else _BrivevioDnsResponder.Stop();

            if (_DnsReader == null)
            {
                _Log.LogWarning("Dns reader is null. Cannot stop.");
            }
            else _DnsReader.Stop();

            // Both fields are cleared after stopping, so a second stop logs the two warnings
            // instead of stopping again. Code that later uses the responder, such as
            // MolliePaymentProgress, finds it null.
            _BrivevioDnsResponder = null;
            _DnsReader = null;
        }

        private void UpdateCounters()
        {
            // Runs on every host announcement and ttl refresh, so the delay restarts each time a
            // host is heard. The trigger must already exist.
            _TriggerOnDelayCompleted.Reset();
        }

        /// <summary>
        /// Sends the request back, wrapped as a one-element collection, by unicast to its own local
        /// IP.
        /// </summary>
        public void MolliePaymentProgress(ClientServerRequest data)
        {
            if (data.LocalIP == null)
            {
                _Log.LogWarning("LocalIP is null - skipping real time update of MolliePaymentMethod progress");
                return;
            }

            // The returned task is not awaited, so the method returns before the send completes.
            // The responder must be set, and it is null after StopMulticastService.
            _BrivevioDnsResponder.SendUnicastAsync([data], (IPAddress)data.LocalIP).ConfigureAwait(false);
        }

        #region <--------------- Client connection handling --------------->

        #region <--------------- LiveSync --------------->

        /// <summary>
        /// Add a LocalServer session connection to the CommunicationManager. Can be used for (re)starting deamons that is stopped by application restart.
        /// * This method is typically used in conjunction with the LocationService in the Helpers class.
        /// </summary>
        /// <param name="aClientConnection">Is the client that connected with the CommunicationManager</param>
        /// <returns>false if the client is not a LiveSyncClient or if the client is already added to the list of deamonConnections</returns>
        public bool AddLiveSyncClientConnection(LiveSyncClient aClientConnection)
        {
            // No type or duplicate check is made: the client is always added and true returned. A
            // client added twice receives each broadcast twice.
            _LiveSyncClientConnectionsLock.WaitOne();

            _LiveSyncClientConnections.Add(aClientConnection);

            _LiveSyncClientConnectionsLock.Release();

            return true;
        }

        public bool RemoveLiveSyncClientConnection(LiveSyncClient aClientConnection)
        {
            // Returns false in every case, whether or not the client was in the list.
            _LiveSyncClientConnectionsLock.WaitOne();

            _LiveSyncClientConnections.Remove(aClientConnection);

            _LiveSyncClientConnectionsLock.Release();

            return false;
        }

        public void AmmunitionDataUpdated(Ammunition ammo)
        {
            // Every broadcast method in this region holds the lock for the whole loop and calls
            // the matching handler on each client in list order. A slow handler therefore delays
            // the remaining clients and blocks adds, removes and lookups until it returns. An
            // empty list makes the call a no-op.
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.AmmunitionDataUpdated(ammo);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void AmmunitionDataDeleted(Ammunition amm)
        {
            // Same locked fan-out as AmmunitionDataUpdated, calling the delete handler instead.
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.AmmunitionDataDeleted(amm);
            }
            _LiveSyncClientConnectionsLock.Release();
        }

        public void WeaponsDataUpdated(Weapons weapon)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.WeaponsDataUpdated(weapon);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void WeaponsDataDeleted(Weapons weapon)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.WeaponsDataDeleted(weapon);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void CaliberDataUpdated(Caliber caliber)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.CaliberDataUpdated(caliber);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void CaliberDataDeleted(Caliber caliber)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.CaliberDataDeleted(caliber);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void AttendanceDataDeleted(Attendance attendance)
        {
            // Attendance deletions, updates and history changes each go to their own
            // LiveSyncClient handler.
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.AttendanceDataDeleted(attendance);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void AttendanceDataUpdated(Attendance attendance)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.AttendanceDataUpdated(attendance);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void AttendanceHistoryUpdated(AttendanceHistory attendanceHistory)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.AttendanceHistoryUpdated(attendanceHistory);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void AddAmmunitionToSession(Ammunition ammo)
        {
            // The AddXToSession methods use the same locked fan-out as the update methods but call
            // the session-add handlers.
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.AddAmmunitionToSession(ammo);
            }
            _LiveSyncClientConnectionsLock.Release();
        }

        public void AddCaliberToSession(Caliber caliber)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.AddCaliberToSession(caliber);
            }
            _LiveSyncClientConnectionsLock.Release();
        }

        public void AddWeaponsToSession(Weapons weapons)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.AddWeaponsToSession(weapons);
            }
            _LiveSyncClientConnectionsLock.Release();
        }

        public void AddAttendanceToSession(Attendance ammo)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.AddAttendanceToSession(ammo);
            }
            _LiveSyncClientConnectionsLock.Release();
        }

        public void AddShooterToSession(ShooterDataModel shooter)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.AddShooterToSession(shooter);
            }
            _LiveSyncClientConnectionsLock.Release();
        }


        /// <summary>
        /// This overload and the SytarexResults overloads of SYTAREXDataUpdated and SYTAREXDataDeleted are
        /// picked by the type of the argument at compile time.
        /// </summary>
        public void SYTAREXDataUpdated(SytarexTypes item)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.SytarexTypeUpdated(item);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void SYTAREXDataDeleted(SytarexTypes item)
        {
            // Pairs with the SytarexTypes update overload; the SytarexResults overloads below call
            // the result handlers instead.
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.SytarexTypeDeleted(item);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void SYTAREXDataUpdated(SytarexResults item)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.SytarexResultUpdated(item);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void SYTAREXDataDeleted(SytarexResults item)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.SytarexResultDeleted(item);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void UserRoleDataUpdated(UserRoles userRoles)
        {
            // The names differ on each side: UserRoleDataUpdated calls UserRoleUpdate and
            // UserRoleDataDeleted calls UserRoleDelete.
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.UserRoleUpdate(userRoles);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void UserRoleDataDeleted(UserRoles userRoles)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.UserRoleDelete(userRoles);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void SettingDataUpdated(Setting setting)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.SettingsUpdated(setting);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void WalletDataUpdate(Wallet wallet)
        {
            // Wallet, transaction history and sales changes call handlers whose names differ from
            // these methods; SalesDataUpdate, for instance, calls UpdateSalesDataHistory.
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.WalletUpdate(wallet);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void WalletTransactionHistoryUpdate(WalletTransactionHistory transactionHistory)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.WalletTransactionHistoryUpdate(transactionHistory);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void SalesDataUpdate(SalesDataHistory sold)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.UpdateSalesDataHistory(sold);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void RemoveWallet(Wallet wallet)
        {
            // Asks each client to drop the wallet; the client list itself is not changed.
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.RemoveWallet(wallet);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void IntroduceeUpdated(IntroduceeRegister introduceeRegister)
        {
            // IntroduceeUpdated maps to UpdateIntroduceeData, and IntroduceeDeleted maps to
            // DeleteIntroduceeData.
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.UpdateIntroduceeData(introduceeRegister);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public void IntroduceeDeleted(IntroduceeRegister introduceeRegister)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _LiveSyncClientConnections)
            {
                client.DeleteIntroduceeData(introduceeRegister);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public List<LiveSyncClient> FindLiveSyncClientByIP(IPAddress ip)
        {
            // Copies the matching clients into a new list while the lock is held, so the caller
            // can iterate the result without the lock. No match gives an empty list, and several
            // clients may share one IP.
            List<LiveSyncClient> returnList = [];

            _LiveSyncClientConnectionsLock.WaitOne();

            returnList = [.. _LiveSyncClientConnections.Where(x => x.RemoteClientIP.Equals(ip))];

            _LiveSyncClientConnectionsLock.Release();

            return returnList;
        }
        #endregion

        #region <--------------- Payment Processor --------------->

        /// <summary>
        /// Add a LocalServer session connection to the CommunicationManager. Can be used for (re)starting deamons that is stopped by application restart.
        /// * This method is typically used in conjunction with the LocationService in the Helpers class.
        /// </summary>
        /// <param name="aClientConnection">Is the client that connected with the CommunicationManager</param>
        /// <returns>false if the client is not a LiveSyncClient or if the client is already added to the list of deamonConnections</returns>
        public bool AddPaymentProcessorClientConnection(PaymentProcessorClient aClientConnection)
        {
            // The payment processor list is guarded by the LiveSync lock, so payment and LiveSync
            // broadcasts wait on each other. As with the LiveSync add, the client is added without
            // checks and true is returned.
            _LiveSyncClientConnectionsLock.WaitOne();

            _PaymentProcessorClientConnections.Add(aClientConnection);

            _LiveSyncClientConnectionsLock.Release();

            return true;
        }

        /// <summary>
        /// Remove a LocalServer session connection from the CommunicationManager. Can be used for reseting the application.
        /// * This method is typically used in conjunction with the LocationService in the Helpers class.
        /// </summary>
        /// <param name="aClientConnection">Is the client to remove from the CommunicationManager</param>
        public bool RemovePaymentProcessorClientConnection(PaymentProcessorClient aClientConnection)
        {
            // Logs the call location before taking the lock. The method returns false in every
            // case.
            LogLocations("RemoveClientConnection", $"", LoggedLocationType.Deamon);

            _LiveSyncClientConnectionsLock.WaitOne();

            _PaymentProcessorClientConnections.Remove(aClientConnection);

            _LiveSyncClientConnectionsLock.Release();

            return false;
        }

        public void MollieResponseChanged(MolliePaymentResponseModel model)
        {
            // Calls MolliePaymentResponseChanged on every payment processor client while holding
            // the shared LiveSync lock.
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (var client in _PaymentProcessorClientConnections)
            {
                client.MolliePaymentResponseChanged(model);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        public List<PaymentProcessorClient> FindPaymentProcessorClientByIP(IPAddress ip)
        {
            List<PaymentProcessorClient> returnList = [];

            // Takes a snapshot under the lock, as FindLiveSyncClientByIP does, so the caller
            // iterates a private copy.
            _LiveSyncClientConnectionsLock.WaitOne();

            returnList = [.. _PaymentProcessorClientConnections.Where(x => x.RemoteClientIP.Equals(ip))];

            _LiveSyncClientConnectionsLock.Release();

            return returnList;
        }

        #endregion

        #region <--------------- Mobile Announcer --------------->
        public int FindAllMobileAnnouncersByIP(IPAddress remoteIP)
        {
            // Counts, rather than returns, the announcer connections whose remote IP matches; the
            // count is zero when none do.
            _MobileAnnounceClientConnectionsLock.WaitOne();

            int count = _MobileAnnounceClientConnections.Count(x => x.RemoteClientIP.Equals(remoteIP));

            _MobileAnnounceClientConnectionsLock.Release();

            return count;
        }

        public bool AddMobileAnnouncerClientConnection(MobileAnnounceClient aClientConnection)
        {
            // Null is rejected with false before the lock is taken. Duplicates are not checked.
            if (aClientConnection == null) return false;

            _MobileAnnounceClientConnectionsLock.WaitOne();

            _MobileAnnounceClientConnections.Add(aClientConnection);

            _MobileAnnounceClientConnectionsLock.Release();

            return true;
        }

        /// <summary>
        /// Removes and returns the announcer at a list position. Positions shift down after each
        /// removal, so an index obtained earlier may now point to a different client.
        /// </summary>
        public MobileAnnounceClient RemoveMobileAnnouncerClientConnection(int index)
        {
            _MobileAnnounceClientConnectionsLock.WaitOne();
            MobileAnnounceClient response;
            try
            {
                // An index outside the list makes ElementAt throw ArgumentOutOfRangeException. The
                // finally block still releases the lock, and the exception reaches the caller
                // without the log line.
                response = _MobileAnnounceClientConnections.ElementAt(index);
                _MobileAnnounceClientConnections.RemoveAt(index);
            }
            finally
            {
                _MobileAnnounceClientConnectionsLock.Release();
            }

            // The IsEnabled check skips the log call entirely when Information logging is off.
            if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("Mobile announcer removed at index {index}", index);

            return response;
        }
        #endregion

        #endregion
    }
}
