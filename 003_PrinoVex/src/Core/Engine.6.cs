using System;
using System.IO;
using Microsoft.Maui.Controls;

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        /// <summary>
        /// Gets the folder used for image processing and creates it when it does not exist yet.
        /// </summary>
        public static string ImageProcesingPath
        {
            get
            {
                // Resolves to MyDocuments/Brivevio/ImageProcessing on every read; the path is
                // rebuilt each time and not cached.
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Brivevio", "ImageProcessing");
                // Checking first keeps the getter from touching the folder when it already exists;
                // callers can rely on the returned folder being present once this returns.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }


        /// <summary>
        /// The unique identifier of this engine instance.
        /// </summary>
        public Guid UniqueInstanceID => _UniqueInstanceID;


        /// <summary>
        /// The number of delta sync client peers discovered better known as the number of stations.
        /// </summary>
        public int DeltaSyncClientDiscoveredCount { get; set; }

        /// <summary>
        /// Whether the engine is running on gun cage display.
        /// </summary>
        public bool IsGunCageDisplay
        {
            get => _IsGunCageDisplay;
            set
            {
                // The field is stored before the handler runs so subscribers reading the property
                // inside the callback already see the new value.
                _IsGunCageDisplay = value;
                // Every role setter raises the same handler, so subscribers learn that some role
                // changed but not which one and must re-read all four flags.
                tom?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Whether the engine is running on a workstation that can purchase goods.
        /// </summary>
        public bool IsWorkstation
        {
            get => _IsWorkstation;
            set
            {
                _IsWorkstation = value;
                tom?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Whether the engine is running on a workstation that is considered the canteen.
        /// </summary>
        public bool IsCanteen
        {
            get => _IsCanteen;
            set
            {
                _IsCanteen = value;
                tom?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Whether the engine is running on a terminal that can process payments directly.
        /// </summary>
        public bool IsPaymentProcessor
        {
            get => _IsPaymentProcessor;
            set
            {
                // Assignment precedes the invoke here as in the other role setters; keep that
                // order if the line is split.
                _IsPaymentProcessor = value; tom?.Invoke(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Sets the number of payment processor clients found and signals the change.
        /// </summary>
        private void UpdatePaymentProcessorClientDiscoveredCount(int count)
        {
            // Assigning through the property rather than the backing field keeps any logic added
            // to its setter on this path; subscribers to OnPaymentProcessorClientCountChanged are
            // notified only through this method, not through the public setter.
            PaymentProcessorClientDiscoveredCount = count;
            // Raised after the count is stored so handlers read the updated
            // PaymentProcessorClientDiscoveredCount.
            tor?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the number of delta sync clients found and signals the change.
        /// </summary>
        private void UpdateDeltaSyncClientDiscoveredCount(int count)
        {
            // The public setter of DeltaSyncClientDiscoveredCount raises nothing; only this method
            // also notifies OnDeltaSyncClientCountChanged subscribers.
            DeltaSyncClientDiscoveredCount = count;
            // The null-conditional call means a count update with no subscribers is silently
            // accepted rather than throwing.
            toq?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Signals that a database has been received.
        /// </summary>
        private void RaiseDatabaseReceiveCompleted()
        {
            // Uses the same backing delegate as the DatabaseReceiveCompleted event, so every
            // handler added there is called here.
            tpj?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Signals a change to the server client counter for payment processor servers to sync with payment processors.
        /// </summary>
        public event PaymentProcessorServerClientCountChanged OnPaymentProcessorServerClientCountChanged
        {
            // Custom accessors route subscriptions into a backing delegate so the class can invoke
            // it by that name; removing a handler that was never added leaves the delegate
            // unchanged.
            add => tou += value;
            remove => tou -= value;
        }


        /// <summary>
        /// Signals a change in the logged on user.
        /// </summary>
        public event LoggedOnUserChanged OnLoggedOnUserChanged
        {
            add => ton += value;
            remove => ton -= value;
        }


        /// <summary>
        /// Signals a change to the server client counter for full sync clients.
        /// </summary>
        public event LiveSyncServerClientCountChangedChanged LiveSyncServerClientCountChanged
        {
            add => tos += value;
            remove => tos -= value;
        }

        /// <summary>
        /// Signals a change to the server client counter for delta sync clients.
        /// </summary>
        public event DeltaSyncClientCountChanged OnDeltaSyncClientCountChanged
        {
            // Shares its backing delegate with UpdateDeltaSyncClientDiscoveredCount, which is the
            // one place shown that raises this event.
            add => toq += value;
            remove => toq -= value;
        }

        /// <summary>
        /// Signals a change to the server client counter.
        /// </summary>
        public event PaymentProcessorClientCountChanged OnPaymentProcessorClientCountChanged
        {
            // Shares its backing delegate with UpdatePaymentProcessorClientDiscoveredCount, which
            // raises it after each count update.
            add => tor += value;
            remove => tor -= value;
        }

        /// <summary>
        /// Is passed on when data is send from this application to another application.
        /// </summary>
        public event DeltaSyncSendingHandler DeltaSyncSending
        {
            add => toy += value;
            remove => toy -= value;
        }

        /// <summary>
        /// Is passed on when data is send from this application to another application.
        /// </summary>
        public event LiveSyncSendingHandler LiveSyncSending
        {
            add => tpc += value;
            remove => tpc -= value;
        }

        /// <summary>
        /// Is triggered after data has been sent and not before.
        /// </summary>
        public event LiveSyncSendCompletedHandler LiveSyncSendCompleted
        {
            add => tpd += value;
            remove => tpd -= value;
        }

        /// <summary>
        /// A database has been received from either the client or server part of the sync process.
        /// </summary>
        public event DatabaseReceiveCompletedHandler DatabaseReceiveCompleted
        {
            // Backed by the delegate invoked from RaiseDatabaseReceiveCompleted.
            add => tpj += value;
            remove => tpj -= value;
        }

        /// <summary>
        /// Is triggered before any data is send during a database sync.
        /// </summary>
        public event DatabaseSendingDataHandler DatabaseSendingData
        {
            add => tpk += value;
            remove => tpk -= value;
        }


        /// <summary>
        /// Signals the UI to be updated after a payment processor hosted wallet's balance has changed.
        /// </summary>
        public event PP_WalletChanged OnPP_WalletChanged
        {
            add => tpn += value;
            remove => tpn -= value;
        }

        /// <summary>
        /// Signals a change in the hosted wallets transaction history.
        /// </summary>
        public event WalletTransactionHistoryChanged OnWalletTransactionHistoryChanged
        {
            add => tpo += value;
            remove => tpo -= value;
        }

        /// <summary>
        /// Signals a change in the payment processor's sales data history.
        /// </summary>
        public event PP_SalesDataHistoryChanged OnPP_SalesDataHistoryChanged
        {
            add => tpp += value;
            remove => tpp -= value;
        }

        /// <summary>
        /// Is triggered when data is sent to the payment processor.
        /// </summary>
        public event PaymentProcessorSendingDataHandler? PaymentProcessorSendingData;

        /// <summary>
        /// Is triggered when data is received from the payment processor.
        /// </summary>
        public event PaymentProcessorReceivingDataHandler? PaymentProcessorReceivingData;

        /// <summary>
        /// Is triggered after a live sync receive has completed.
        /// </summary>
        public event LiveSyncReceiveCompletedHandler? LiveSyncReceiveCompleted;

        /// <summary>
        /// Is triggered after a delta sync receive has completed.
        /// </summary>
        public event DeltaSyncReceiveCompletedHandler? DeltaSyncReceiveCompleted;

        /// <summary>
        /// Signals the UI to stop showing the busy indicator.
        /// </summary>
        public event OnStopBusyIndicatorHandler? OnStopBusyIndicator;

    }
}
