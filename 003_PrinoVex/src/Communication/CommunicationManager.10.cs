/*
 * Pushes data-change notifications to connected clients, counts connections, and records hosts
 * found by discovery, for the partial CommunicationManager. Two locks split the shared state.
 * _PaymentProcessorClientConnectionsLock guards the payment processor client list and
 * _HostAddresses. _LiveSyncClientConnectionsLock guards the live sync list and is also taken when
 * the delta sync list is counted. Most PP_ broadcast methods hold the relevant lock while calling
 * each client in turn, so a slow client delays the rest. The license update and wallet transaction
 * paths instead snapshot the list or hand the work to tasks.
 */
using Azure;
using PrinoVex.Communication.Interfaces;
using PrinoVex.Communication.Models;
using PrinoVex.Controls.Partials;
using PrinoVex.Database.Models;
using PrinoVex.Mollie;
using PrinoVex.Pages.Partials;
using PrinoVex.Utilities;
using Makaretu.Dns;
using Newtonsoft.Json;
using Syncfusion.Pdf;
using Syncfusion.XlsIO;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using static PrinoVex.Communication.Models.DnsResponderAnnounce;

namespace PrinoVex.Communication
{
    internal partial class CommunicationManager
    {
        /// <summary>
        /// Counts only the _SyncServerConnections entries whose ClientType is Server. The entries
        /// are read without taking either lock.
        /// </summary>
        public int GetRecordCountConnectionClientType()
        {
            return this._SyncServerConnections.Count((ServerClientStatusModel c) => c.ClientType == ClientServiceType.ServiceType.Server);
        }

        /// <summary>
        /// Counts only the _SyncServerConnections entries whose ClientType is Client.
        /// </summary>
        public int GetRecordCountConnectionServerType()
        {
            return this._SyncServerConnections.Count((ServerClientStatusModel c) => c.ClientType == ClientServiceType.ServiceType.Client);
        }

        /// <summary>
        /// IPAddress.Parse throws for a null or malformed string, so the caller must pass a valid
        /// address text. The result is how many discovered entries share that RemoteIP, and it is 0
        /// when none match. _HostAddresses is read here without the payment processor lock.
        /// </summary>
        public int GetHostAddressFromRemoteIP(string RemoteIP)
        {
            IPAddress remoteIip = IPAddress.Parse(RemoteIP);
            return (from a in _HostAddresses
                    where a.RemoteIP.Equals(remoteIip)
                    select a).Count();
        }

        public void PP_UpdateSalesDataHistory(SalesDataHistory Sdh)
        {
            // The lock stays held for the whole loop, so no payment processor connection can be
            // added or removed while each client saves the record.
            _PaymentProcessorClientConnectionsLock.WaitOne();
            foreach (PaymentProcessorClient _PaymentProcessorClientConnection in this._PaymentProcessorClientConnections)
            {
                _PaymentProcessorClientConnection.SaveSalesDataHistory(Sdh);
            }
            _PaymentProcessorClientConnectionsLock.Release();
        }

        /// <summary>
        /// Does the same work as PP_UpdateSalesDataHistory: every payment processor client gets
        /// SaveSalesDataHistory, with the lock held across the loop.
        /// </summary>
        public void PP_AddSalesDataHistory(SalesDataHistory sdh)
        {
            _PaymentProcessorClientConnectionsLock.WaitOne();
            foreach (PaymentProcessorClient _PaymentProcessorClientConnection in this._PaymentProcessorClientConnections)
            {
                _PaymentProcessorClientConnection.SaveSalesDataHistory(sdh);
            }
            _PaymentProcessorClientConnectionsLock.Release();
        }

        /// <summary>
        /// The license file goes first to every live sync client and then to every payment
        /// processor client.
        /// </summary>
        public void PP_UpdateLicenseFile(LicenseFile File)
        {
            LiveSyncClient[] temp;
            _LiveSyncClientConnectionsLock.WaitOne();
            // Copying to an array lets the lock be released before any client call runs. Slow
            // saves then do not block changes to the connection list, and the list can change
            // during the loop without disturbing it.
            temp = _LiveSyncClientConnections.ToArray();
            _LiveSyncClientConnectionsLock.Release();
            {
                for (int idx = 0; idx < temp.Length; idx++)
                {
                    LiveSyncClient liveClient = temp[idx];
                    liveClient.SaveLicenseFile(File);
                }
            }

            // The payment processor list is snapshotted the same way, under its own lock, so the
            // two locks are never held together here.
            _PaymentProcessorClientConnectionsLock.WaitOne();
            PaymentProcessorClient[] paymentProcessorClients = _PaymentProcessorClientConnections.ToArray();
            _PaymentProcessorClientConnectionsLock.Release();
            {
                for (int idx = 0; idx < paymentProcessorClients.Length; idx++)
                {
                    PaymentProcessorClient paymentClient = paymentProcessorClients[idx];
                    paymentClient.SaveLicenseFile(File);
                }
            }
        }

        public void PP_UpdateUserSetting(UserSettings us)
        {
            _PaymentProcessorClientConnectionsLock.WaitOne();
            foreach (PaymentProcessorClient _PaymentProcessorClientConnection in this._PaymentProcessorClientConnections)
            {
                _PaymentProcessorClientConnection.SaveUserSetting(us);
            }
            _PaymentProcessorClientConnectionsLock.Release();
        }

        public void PP_AttendanceStatusTypeUpdated(AttendanceStatusType ast)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (LiveSyncClient _LiveSyncClientConnection in this._LiveSyncClientConnections)
            {
                _LiveSyncClientConnection.UpdateAttendanceStatusType(ast);
            }
            _LiveSyncClientConnectionsLock.Release();
        }

        public void PP_AttendanceHistoryAdded(AttendanceHistory ah)
        {
            // A standalone engine has no live sync peers to notify, so the method returns before
            // taking the lock.
            if (App.Engine.IsStandAlone)
            {
                return;
            }
            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (LiveSyncClient _LiveSyncClientConnection in this._LiveSyncClientConnections)
            {
                _LiveSyncClientConnection.AttendanceHistoryAdded(ah);
            }
            _LiveSyncClientConnectionsLock.Release();
        }

        public void PP_IntroduceeRegisterUpdated(IntroduceeRegister ir)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (LiveSyncClient _LiveSyncClientConnection in this._LiveSyncClientConnections)
            {
                _LiveSyncClientConnection.IntroduceeRegisterUpdated(ir);
            }
            _LiveSyncClientConnectionsLock.Release();
        }

        public void PP_ShooterDataModelUpdated(ShooterDataModel sdm)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (LiveSyncClient _LiveSyncClientConnection in this._LiveSyncClientConnections)
            {
                _LiveSyncClientConnection.ShooterDataModelUpdated(sdm);
            }
            _LiveSyncClientConnectionsLock.Release();
        }

        public void PP_WeaponCategoryUpdated(WeaponCategory wc)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (LiveSyncClient _LiveSyncClientConnection in this._LiveSyncClientConnections)
            {
                _LiveSyncClientConnection.WeaponCategoryUpdated(wc);
            }
            _LiveSyncClientConnectionsLock.Release();
        }

        public void PP_AmmunitionCategoryUpdated(AmmunitionCategories ac)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (LiveSyncClient _LiveSyncClientConnection in this._LiveSyncClientConnections)
            {
                _LiveSyncClientConnection.AmmunitionCategoryUpdated(ac);
            }
            _LiveSyncClientConnectionsLock.Release();
        }

        public void PP_WalletUpdated(Wallet wallet)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (LiveSyncClient _LiveSyncClientConnection in this._LiveSyncClientConnections)
            {
                _LiveSyncClientConnection.PP_WalletUpdated(wallet);
            }
            _LiveSyncClientConnectionsLock.Release();
        }

        public void PP_UserTagUpdated(UserTags userTags)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (LiveSyncClient _LiveSyncClientConnection in this._LiveSyncClientConnections)
            {
                _LiveSyncClientConnection.UserTagUpdated(userTags);
            }
            _LiveSyncClientConnectionsLock.Release();
        }

        public void PP_TargetUpdated(Target target)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (LiveSyncClient _LiveSyncClientConnection in this._LiveSyncClientConnections)
            {
                _LiveSyncClientConnection.TargetUpdated(target);
            }
            _LiveSyncClientConnectionsLock.Release();
        }

        public void PP_CaliberUpdated(Caliber caliber)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (LiveSyncClient _LiveSyncClientConnection in this._LiveSyncClientConnections)
            {
                _LiveSyncClientConnection.CaliberUpdated(caliber);
            }
            _LiveSyncClientConnectionsLock.Release();
        }

        public void PP_SettingUpdated(Setting setting)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (LiveSyncClient _LiveSyncClientConnection in this._LiveSyncClientConnections)
            {
                _LiveSyncClientConnection.SettingUpdated(setting);
            }
            _LiveSyncClientConnectionsLock.Release();
        }

        public void PP_MemberCategoryUpdated(MemberCategories memberCategory)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (LiveSyncClient _LiveSyncClientConnection in this._LiveSyncClientConnections)
            {
                _LiveSyncClientConnection.MemberCategoryUpdated(memberCategory);
            }
            _LiveSyncClientConnectionsLock.Release();
        }

        public void PP_AttendanceUpdated(Attendance attendance)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (LiveSyncClient _LiveSyncClientConnection in this._LiveSyncClientConnections)
            {
                _LiveSyncClientConnection.AttendanceUpdated(attendance);
            }
            _LiveSyncClientConnectionsLock.Release();
        }
        /// <summary>
        /// The live_port message type is passed on to the communication layer's
        /// SendStartLiveSyncProcess. No client list or lock is used here.
        /// </summary>
        public void PP_StartLiveSyncProcess()
        {
            App.Communication.SendStartLiveSyncProcess(DnsResponderAnnounce.eMessageType.live_port);
        }
        public void PP_SalesDataHistoryUpdated(SalesDataHistory salesDataHistory)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (LiveSyncClient _LiveSyncClientConnection in this._LiveSyncClientConnections)
            {
                _LiveSyncClientConnection.SaveSalesDataHistory(salesDataHistory);
            }
            _LiveSyncClientConnectionsLock.Release();
        }
        public void PP_UserTagTransactionHistoryUpdated(UserTagTransactionHistory utth)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (LiveSyncClient _LiveSyncClientConnection in this._LiveSyncClientConnections)
            {
                _LiveSyncClientConnection.UserTagTransactionHistoryUpdated(utth);
            }
            _LiveSyncClientConnectionsLock.Release();
        }
        public void PP_WalletTransctionUpdated(WalletTransactionHistory wth)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            // The foreach variable is fresh on each iteration, so each lambda captures its own
            // client rather than the last one.
            foreach (LiveSyncClient current in this._LiveSyncClientConnections)
            {
                // Each client gets its own task and its own DeepCopy of the transaction, so
                // concurrent handlers never share one instance. The lock is released once the
                // tasks are scheduled, not when they finish, and the tasks may complete in any
                // order.
                Task.Run(() => current.WalletTransactionUpdated(wth.DeepCopy()));
            }
            _LiveSyncClientConnectionsLock.Release();
        }

        public void AddDiscoveredClient(BrivevioDnsServerResponse response)
        {
            // A response carrying this engine's own LocalIP is dropped, so the machine never
            // records itself as a discovered host.
            if (!response.LocalIP.Equals(App.Engine.LocalIP))
            {
                // _HostAddresses is guarded by the payment processor lock, not a lock of its own.
                _PaymentProcessorClientConnectionsLock.WaitOne();
                if (_HostAddresses.All((BrivevioDnsServerResponse c) => !c.LocalIP.Equals(response.LocalIP)))
                {
                    _HostAddresses.Add(response);
                }
                _PaymentProcessorClientConnectionsLock.Release();
            }
        }

        public int DiscoveredUniqueClientIpCount()
        {
            _PaymentProcessorClientConnectionsLock.WaitOne();
            int counter = this._HostAddresses.GroupBy((BrivevioDnsServerResponse c) => c.RemoteIP.ToString()).Count();
            _PaymentProcessorClientConnectionsLock.Release();
            return counter;
        }

        public int PP_ConnectionCount()
        {
            _PaymentProcessorClientConnectionsLock.WaitOne();
            // Reading Count under the lock gives a value consistent with any add or remove done
            // under the same lock. The value may be stale as soon as the lock is released.
            int count = this._PaymentProcessorClientConnections.Count;
            _PaymentProcessorClientConnectionsLock.Release();
            return count;
        }

        public Int16 LiveSyncClientConnectionsCount()
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            // In an unchecked context the cast to Int16 keeps only the low 16 bits of the count.
            // Counts up to 32767 are returned unchanged.
            Int16 count = (Int16)this._LiveSyncClientConnections.Count;
            _LiveSyncClientConnectionsLock.Release();
            return count;
        }

        public Int16 DeltaSyncClientConnectionsCount()
        {
            // The delta sync list is counted under the live sync lock, so whatever changes that
            // list must take the same lock for the count to be consistent.
            _LiveSyncClientConnectionsLock.WaitOne();
            Int16 count = (Int16)this._DeltaSyncClientConnections.Count;
            _LiveSyncClientConnectionsLock.Release();
            return count;
        }
    }
}
