using System.Net;
using System.Net.Sockets;

using Microsoft.Extensions.Logging;

using Makaretu.Dns;

using PrinoVex.Communication.Models;
using PrinoVex.Core.CoreEventArgs;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;

namespace PrinoVex.Core
{
    /// <summary>
    /// What the sync servers, clients and the communication manager report to the engine: the
    /// station's sync address and identity, the traffic and connection counts the title bar shows,
    /// and the wallet and sales data the payment processor keeps.
    /// </summary>
    internal partial class Engine
    {
        private IPAddress? _LocalIP;

        /// <summary>
        /// This station's sync address: the "LocalIP" setting when LoadSettings found one, else
        /// the first IPv4 address of this machine that is not a loopback address.
        /// </summary>
        public IPAddress LocalIP
        {
            get => this._LocalIP ??= MulticastService.GetIPAddresses()
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a)) ?? IPAddress.Loopback;
            set => this._LocalIP = value;
        }

        /// <summary>
        /// Reads this station's sync address from its "LocalIP" setting (a station's own setting,
        /// not one of SettingsToSync); without a readable one the first IPv4 address stays.
        /// </summary>
        private async Task LoadLocalIP()
        {
            var setting = await this.Database.LoadSetting("LocalIP");
            if (setting.RowGuid != Guid.Empty && IPAddress.TryParse(setting.Value, out IPAddress? address))
                this.LocalIP = address;
        }

        /// <summary>
        /// Identifies this running instance in announcements and requests, so its own come back
        /// recognised.
        /// </summary>
        public Guid GetUniqueInstanceID => this._UniqueInstanceID;

        /// <summary>
        /// The station the others sync with: the payment processor holds the wallets and settings.
        /// </summary>
        public bool IsHubProcessor => this.IsPaymentProcessor;

        /// <summary>
        /// Set when every live sync client answered the last canteen report request.
        /// </summary>
        public bool AllTerminalsResponded { get; private set; }

        public void Log(LogLevel level, string message, params object?[] args) => this._Log?.Log(level, message, args);

        public void DeltaSyncSending() => this.OnDeltaSyncSending?.Invoke(this, EventArgs.Empty);
        public void DeltaSyncSendCompleted() => this.OnDeltaSyncSendCompleted?.Invoke(this, EventArgs.Empty);
        public void DeltaSyncReceiving() => this.OnDeltaSyncReceiving?.Invoke(this, EventArgs.Empty);
        public void DeltaSyncReceiveCompleted() => this.OnDeltaSyncReceiveCompleted?.Invoke(this, EventArgs.Empty);
        public void DeltaSyncStarted(string message) => this.SyncClientStatusUpdate(message);
        public void DeltaSyncCompleted() => this.SyncClientStatusUpdate("Delta sync completed.");

        public void LiveSyncSending() => this.OnLiveSyncSending?.Invoke(this, EventArgs.Empty);
        public void LiveSyncSendCompleted() => this.OnLiveSyncSendCompleted?.Invoke(this, EventArgs.Empty);
        public void LiveSyncReceiving() => this.OnLiveSyncReceiving?.Invoke(this, EventArgs.Empty);
        public void LiveSyncReceiveCompleted() => this.RaiseLiveSyncReceiveCompleted();

        public void PaymentProcessorSendingData() => this.RaisePaymentProcessorSendingData();
        public void PaymentProcessorSendData() => this.RaisePaymentProcessorSendingData();
        public void PaymentProcessorSendCompleted() => this.OnPaymentProcessorSendCompleted?.Invoke(this, EventArgs.Empty);
        public void PaymentProcessorReceivingData() => this.OnPaymentProcessorReceivingData?.Invoke(this, EventArgs.Empty);
        public void PaymentProcessorReceiveCompleted() => this.OnPaymentProcessorReceiveCompleted?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// The mobile announce server hands the phones this station's data: its traffic shows on
        /// the database light.
        /// </summary>
        public void MobileAnnounceSending() => this.OnDatabaseSendingData?.Invoke(this, EventArgs.Empty);
        public void MobileAnnounceSendingData() => this.OnDatabaseSendingData?.Invoke(this, EventArgs.Empty);
        public void MobileAnnounceSendCompleted() => this.OnDatabaseSendCompleted?.Invoke(this, EventArgs.Empty);
        public void MobileAnnounceReceiving() => this.OnDatabaseReceivingData?.Invoke(this, EventArgs.Empty);
        public void MobileAnnounceReceivingData() => this.OnDatabaseReceivingData?.Invoke(this, EventArgs.Empty);
        public void MobileAnnounceReceiveCompleted() => this.OnDatabaseReceiveCompleted?.Invoke(this, EventArgs.Empty);

        public void ConnectedDeltaSyncClientCount(int count)
        {
            this.DeltaSyncConnectedClientCount = count;
            this.OnDeltaSyncClientCountChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ConnectedLiveSyncClientCount(int count) => this.SetLiveSyncConnectedClientCount(count);

        public void ConnectedPaymentProcessorClientCount(int count)
        {
            this.PaymentProcessorConnectedClientCount = count;
            this.OnPaymentProcessorClientCountChanged?.Invoke(this, EventArgs.Empty);
        }

        public void DiscoveredDeltaSyncClientCount(int count)
        {
            this.DeltaSyncClientDiscoveredCount = count;
            this.OnTotalDiscoveredClientCountChanged?.Invoke(this, EventArgs.Empty);
        }

        public void DiscoveredLiveSyncClientCount(int count)
        {
            this.LiveSyncClientDiscoveredCount = count;
            this.OnTotalDiscoveredClientCountChanged?.Invoke(this, EventArgs.Empty);
        }

        public void DiscoveredPaymentProcessorCount(int count)
        {
            this.PaymentProcessorClientDiscoveredCount = count;
            this.OnTotalDiscoveredClientCountChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Counts the canteen reports the live sync clients send back.
        /// </summary>
        public void CanteenReportReceived(GetCanteenReportResponse response)
        {
            this._CanteenResponseCount++;
            this.AllTerminalsResponded = this._CanteenResponseCount == this.LiveSyncConnectedClientCount;
        }

        /// <summary>
        /// Another station closed the day: the members still signed in here are signed off.
        /// </summary>
        public void EndOfDayActions() => this.CheckEndOfDayAtAppStart().Forget();

        /// <summary>
        /// A member's wallet as the payment processor answered it.
        /// </summary>
        public void UpdateWallet(Wallet wallet) => this.OnWalletChanged?.Invoke(this, wallet);

        /// <summary>
        /// On the payment processor: stores a wallet and hands it to its listeners.
        /// </summary>
        public async Task<bool> PP_UpdateWallet(Wallet wallet, bool fromNetMQ = false)
        {
            Wallet saved = await this._Database.SaveWallet(wallet, fromNetMQ);
            this.On_PP_WalletChanged?.Invoke(this, new WalletEventArgs(saved, fromNetMQ));
            this.UpdateWallet(saved);
            return saved is not null;
        }

        /// <summary>
        /// On the payment processor: stores wallet transactions, which also refreshes the wallets.
        /// </summary>
        public async Task PP_UpdateWalletTransactionHistory(List<WalletTransactionHistory> histories, bool fromNetMQ)
        {
            foreach (WalletTransactionHistory history in histories)
                await this._Database.InsertWalletTransactionHistory(history, fromNetMQ);
            this.OnWalletTransactionHistoryChanged?.Invoke(this, new WalletTransactionHistoryEventArgs(histories, fromNetMQ));
        }

        /// <summary>
        /// On the payment processor: stores a sale's history line.
        /// </summary>
        public async Task PP_UpdateSalesDataHistory(SalesDataHistory salesDataHistory, bool fromNetMQ)
        {
            await this._Database.UpdateSalesDataHistory(salesDataHistory, fromNetMQ);
            this.On_PP_SalesDataHistoryChanged?.Invoke(this, new SalesDataHistoryEventArgs(salesDataHistory, fromNetMQ));
        }
    }
}
