using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.Mail;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Xml.Serialization;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Mollie.Api.Client;
using Mollie.Api.Models;
using Mollie.Api.Models.Payment.Request;
using Mollie.Api.Models.Payment.Response;

using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf;
using Syncfusion.Drawing;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;

using PrinoVex.Helpers;
using PrinoVex.Communication.Models;
using PrinoVex.Common;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Extensions;
using PrinoVex.Managers;
using PrinoVex.Models;
using PrinoVex.Printers.Models;
using PrinoVex.Services;
using PrinoVex.UserControls;

namespace PrinoVex.Core
{
    partial class Engine
    {
        #region Private Fields
        private string _ShutdownArguments;
        private DateTime _StartupTime;
        private int _LiveSyncConnectedClientCount;
        private int _DeltaSyncConnectedClientCount;
        private int _PaymentProcessorConnectedClientCount;
        private int _LiveSyncConnectedServerCount;
        private int _DeltaSyncConnectedServerCount;
        private int _PaymentProcessorConnectedServerCount;
        private int _LiveSyncDiscoveredServerCount;
        private int _LiveSyncDiscoveredClientCount;
        private int _TotalDiscoveredClientCount;
        private int _PaymentProcessorDiscoveredClientCount;
        private bool _reportRangeUsage;
        private bool _isStandAlone;
        private bool _isGunCage;
        private bool _IsCanteen;
        private bool _IsGunCageDisplay;
        private bool _IsWorkstation;
        private string _CommunicationsPassword;
        private string _DatabasePassword;
        private bool _IsPaymentProcessor;
        private bool _isAttendanceKiosk;
        private bool _IsIdealEnabled;
        private string _MollieKey;
        private string _MollieWebSuccess;
        private string _CurrentVersion;
        private VolatileDataModel _NonVolatileData;
        private CheckForInternetHelper _InternetCheck;
        private MessageQueue _messageQueue;
        private bool _isEngineStarted;
        private readonly List<MemberData> _LoggedOnUserList;
        private ILogger<Engine> _Log;
        private ILoggerFactory _LogFactory;
        private readonly TriggerOnDelayCompleted _60SecondCycle;
        private DatabaseEngine _Database;
        private readonly SemaphoreSlim _SemaphoreSlim_DbLock;
        private Printers.LabelPrintQueue _LabelPrinter;
        private bool _lockoutDbForBackup;
        private CancellationTokenSource _CtsEmailService;
        private EmailService _emailService;
        private bool _isBusy;
        private bool _isInternetAvailable;
        private bool _isPrinterReady;
        private readonly Guid _UniqueInstanceID;
        private PrinterDetails _CachedPrinterDetails;
        private object _syncLock;
        private int _CanteenResponseCount;
        private bool _ShutdownInitiated;
        private bool _isSettingsLoaded;
        private List<string> _startupErrors;
        private Models.Settings _settings;
        private DbSecurity _DbSecurity;
        #endregion

        private Engine()
        {
            try
            {
                this._StartupTime = DateTime.MinValue;

                this.SetApplicationVersion();

                return;
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }

        partial void SetPredicate();

        #region Public Properties
        public string ShutdownArguments
        {
            get { return this._ShutdownArguments; }
        }

        /// <summary>
        /// Method to return our startup time.
        /// </summary>
        public DateTime StartupTime
        {
            get { return _StartupTime; }
        }

        /// <summary>
        /// Method to return the number of live sync clients connected to our server.
        /// </summary>
        public int LiveSyncConnectedClientCount
        {
            get { return this._LiveSyncConnectedClientCount; }
            private set { this._LiveSyncConnectedClientCount = value; }
        }

        /// <summary>
        /// Method to return the number of delta sync clients connected to our server.
        /// </summary>
        public int DeltaSyncConnectedClientCount
        {
            get { return this._DeltaSyncConnectedClientCount; }
            private set { this._DeltaSyncConnectedClientCount = value; }
        }

        /// <summary>
        /// Method to return the number of payment processor clients connected to our server.
        /// </summary>
        public int PaymentProcessorConnectedClientCount
        {
            get { return this._PaymentProcessorConnectedClientCount; }
            private set { this._PaymentProcessorConnectedClientCount = value; }
        }

        public int LiveSyncConnectedServerCount
        {
            get { return this._LiveSyncConnectedServerCount; }
            private set { this._LiveSyncConnectedServerCount = value; }
        }

        public int DeltaSyncConnectedServerCount
        {
            get { return this._DeltaSyncConnectedServerCount; }
            private set { this._DeltaSyncConnectedServerCount = value; }
        }

        public int PaymentProcessorConnectedServerCount
        {
            get { return this._PaymentProcessorConnectedServerCount; }
            private set { this._PaymentProcessorConnectedServerCount = value; }
        }

        public int LiveSyncDiscoveredServerCount
        {
            get { return this._LiveSyncDiscoveredServerCount; }
        }

        public int LiveSyncDiscoveredClientCount
        {
            get { return this._LiveSyncDiscoveredClientCount; }
        }

        public int TotalDiscoveredClientCount
        {
            get { return this._TotalDiscoveredClientCount; }
        }

        public bool ReportRangeUsage
        {
            get { return this._reportRangeUsage; }
        }

        public bool IsStandAlone
        {
            get { return this._isStandAlone; }
        }

        public bool IsGunCage
        {
            get { return this._isGunCage; }
        }

        public bool IsCanteen
        {
            get { return this._IsCanteen; }
        }

        public bool IsGunCageDisplay
        {
            get { return this._IsGunCageDisplay; }
        }

        public bool IsWorkstation
        {
            get { return this._IsWorkstation; }
        }

        public bool IsPaymentProcessor
        {
            get { return this._IsPaymentProcessor; }
            private set{ this._IsPaymentProcessor = value; }
        }

        public bool IsAttendanceKiosk
        {
            get { return this._isAttendanceKiosk; }
        }

        public bool IsIdealEnabled
        {
            get { return this._IsIdealEnabled; }
        }

        public bool IsBusy
        {
            get { return this._isBusy; }
            set { this._isBusy = value; }
        }

        public string MollieWebSuccess
        {
            get { return this._MollieWebSuccess; }
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Method to get our application version.
        /// </summary>
        private void SetApplicationVersion()
        {
            var version = global::Windows.ApplicationModel.Package.Current.Id.Version;

            string reversion = version.Revision.ToString();

            if (reversion.Equals("0")) reversion = string.Empty;

            if (!string.IsNullOrEmpty(reversion)) reversion = "-" + reversion;
            this._CurrentVersion = string.Format("{0}.{1}.{2}" + reversion, version.Major, version.Minor, version.Build);
        }
        #endregion

        #region Interface Implementation
        public IVolatileData GetVolatileData() { return this._NonVolatileData; }
        #endregion

        #region Delegates
        public delegate void OnStartBusyIndicatorHandler(object sender, PrinoVex.Common.BrivevioEventArgs e);
        public event OnStartBusyIndicatorHandler OnStartBusyIndicator;

        public delegate void OnStopBusyIndicatorHandler(object sender, EventArgs e);
        public event OnStopBusyIndicatorHandler OnStopBusyIndicator;

        public delegate void DbStatusMessageChanged(object sender, string message);
        public event DbStatusMessageChanged dbStatusMessageChanged;

        public delegate void EngineStarted(object sender, EventArgs e);
        public event EngineStarted engineStarted;

        public delegate void RolesChanged(object sender, EventArgs e);
        public event RolesChanged rolesChanged;

        public delegate void LoggedOnUserChanged(object sender, EventArgs e);
        public event LoggedOnUserChanged loggedOnUserChanged;

        public delegate void TotalDiscoveredClientCountChanged(object sender, EventArgs e);
        public event TotalDiscoveredClientCountChanged totalDiscoveredClientCountChanged;

        public delegate void LiveSyncClientCountChanged(object sender, EventArgs e);
        public event LiveSyncClientCountChanged liveSyncClientCountChanged;

        public delegate void DeltaSyncClientCountChanged(object sender, EventArgs e);
        public event DeltaSyncClientCountChanged deltaSyncClientCountChanged;

        public delegate void PaymentProcessorClientCountChanged(object sender, EventArgs e);
        public event PaymentProcessorClientCountChanged paymentProcessorClientCountChanged;

        public delegate void LiveSyncServerClientCountChangedChanged(object sender, EventArgs e);
        public event LiveSyncServerClientCountChangedChanged liveSyncServerClientCountChanged;

        public delegate void DeltaSyncServerClientCountChanged(object sender, EventArgs e);
        public event DeltaSyncServerClientCountChanged deltaSyncServerClientCountChanged;

        public delegate void PaymentProcessorServerClientCountChanged(object sender, EventArgs e);
        public event PaymentProcessorServerClientCountChanged paymentProcessorServerClientCountChanged;

        public delegate void DeltaSyncStatusUpdateHandler(object sender, PrinoVex.Communication.Models.DeltaSyncMessageEventArgs e);
        public event DeltaSyncStatusUpdateHandler deltaSyncStatusUpdated;

        public delegate void DeltaSyncReceivingHandler(object sender, EventArgs e);
        public event DeltaSyncReceivingHandler deltaSyncReceivingData;

        public delegate void DeltaSyncReceiveCompletedHandler(object sender, EventArgs e);
        public event DeltaSyncReceiveCompletedHandler deltaSyncReceiveCompleted;

        public delegate void DeltaSyncSendingHandler(object sender, EventArgs e);
        public event DeltaSyncSendingHandler deltaSyncSendingData;

        public delegate void DeltaSyncSendCompletedHandler(object sender, EventArgs e);
        public event DeltaSyncSendCompletedHandler deltaSyncSendCompleted;

        public delegate void LiveSyncReceivingHandler(object sender, EventArgs e);
        public event LiveSyncReceivingHandler liveSyncReceivingData;

        public delegate void LiveSyncReceiveCompletedHandler(object sender, EventArgs e);
        public event LiveSyncReceiveCompletedHandler liveSyncReceiveCompleted;

        public delegate void LiveSyncSendingHandler(object sender, EventArgs e);
        public event LiveSyncSendingHandler liveSyncSendingData;

        public delegate void LiveSyncSendCompletedHandler(object sender, EventArgs e);
        public event LiveSyncSendCompletedHandler liveSyncSendCompleted;

        public delegate void PaymentProcessorReceivingDataHandler(object sender, EventArgs e);
        public event PaymentProcessorReceivingDataHandler paymentProcessorReceivingData;

        public delegate void PaymentProcessorReceiveCompletedHandler(object sender, EventArgs e);
        public event PaymentProcessorReceiveCompletedHandler paymentProcessorReceiveCompleted;

        public delegate void PaymentProcessorSendingDataHandler(object sender, EventArgs e);
        public event PaymentProcessorSendingDataHandler paymentProcessorSendingData;

        public delegate void PaymentProcessorSendCompletedHandler(object sender, EventArgs e);
        public event PaymentProcessorSendCompletedHandler paymentProcessorSendCompleted;

        public delegate void DatabaseReceivingDataHandler(object sender, EventArgs e);
        public event DatabaseReceivingDataHandler databaseReceivingData;

        public delegate void DatabaseReceiveCompletedHandler(object sender, EventArgs e);
        public event DatabaseReceiveCompletedHandler databaseReceiveCompleted;

        public delegate void DatabaseSendingDataHandler(object sender, EventArgs e);
        public event DatabaseSendingDataHandler databaseSendingData;

        public delegate void DatabaseSendCompletedHandler(object sender, EventArgs e);
        public event DatabaseSendCompletedHandler databaseSendCompleted;

        public delegate void WalletChanged(object sender, EventArgs e);
        public event WalletChanged walletChanged;

        public delegate void PP_WalletChanged(object sender, EventArgs e);
        public event PP_WalletChanged pp_walletChanged;

        public delegate void WalletTransactionHistoryChanged(object sender, EventArgs e);
        public event WalletTransactionHistoryChanged walletTransactionHistoryChanged;

        public delegate void PP_SalesDataHistoryChanged(object sender, EventArgs e);
        public event PP_SalesDataHistoryChanged pp_salesDataHistoryChanged;
        #endregion

        /// <summary>
        /// Method to process incoming messages from our message queue.
        /// This will trigger our start up methods to coordinate
        /// event handling.
        /// </summary>
        private void ProcessStartupQueueOnMessageReceived()
        {
            while (true)
            {
                Message message = null;

                try
                {
                    message = _messageQueue.GetMessage();
                    _Log.LogInformation("startup method call receieved. info: function: '{method}' | success: '{sucess}'", message.Method, message.ProcessResult == ProcessResult.Success);
                }
                catch (Exception ex)
                {
                    if (!ex.Message.Equals("queue_is_empty"))
                    {
                        _Log.LogError($"unable to retrieve startup message. error: '{ex.Message}'");
                        return;
                    }
                    else
                    {
                        return;
                    }
                }

                switch (message.Method)
                {
                    case MethodCall.StartScreenInitialized:
                        {
                            // Verify required file/folder exists
                            VerifyPdfLogExportFolderExist();

                            // Verify backup folder exists
                            VerifyBackupFolderExist();

                            // Verify MIDI file got deployed to take client care of.
                            VerifyMidiFileDeployed();

                            string dbFileName = this._DbSecurity.GetDbUserFile();

                            try
                            {
                                using (_SemaphoreSlim_DbLock.Lock())
                                {
                                    this._Database = new DatabaseEngine(dbFileName, this.GetDatabasePassword());
                                    this._Database.dbStatusMessageChanged += (sender, e)
                                        => dbStatusMessageChanged?.Invoke(sender, e);
                                }

                                this._Log.LogInformation($"database connected. info: file: '{dbFileName}'");
                                _Log.LogInformation($"database time: '{this._Database.GetUtc().ToLocalTime()}'");

                            }
                            catch (Exception ex)
                            {
                                this._Log.LogColor(ex, $"database connection is FAIL. error: '{ex.Message}'");
                                this.engineStarted.Invoke(this, new EventArgs());
                                return;
                            }

                            Task.Run(async () =>
                            {
                                try
                                {
                                    await VerifyDatabaseTransactionTablesAsync();

                                    await this._Database.RemoveDuplicateCompletedVariableCostRecordAsync();
                                }
                                catch (Exception ex)
                                {
                                    this._Log.LogColor(ex, ex);
                                }
                            }).ConfigureAwait(false);

                            if (this._isAttendanceKiosk == false)
                            {
                                try
                                {
                                    Task.Run(async () =>
                                    {
                                        await InitializePrinterManagerAsync().ConfigureAwait(false);

                                        await StartEmailServiceAsync().ConfigureAwait(false);
                                    }).ConfigureAwait(false);

                                }
                                catch (Exception ex)
                                {
                                    this._Log.LogError(ex.Message);
                                }
                            }

                            if (this._IsPaymentProcessor == true)
                            {
                                try
                                {
                                    this._Log.LogInformation("attempting to initialize mollie switchboard...");

                                    if (!this._emailService.Sender_Email.Contains("club-mail.example"))
                                    {
                                        throw new Exception($"Mollie Switchboard initialization FAIL. error: 'Settings failed profile check.'");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    this._Log.LogError($"mollie switchboard initialized FAIL. error: '{ex.Message}'");
                                }
                            }
                            else
                            {
                                this._Log.LogInformation("mollie switchboard initialized SKIPPED. info: 'This is not a payment processor client'");
                            }

                            try
                            {
                                this.VerifyInternetConnectivity();
                            }
                            catch (Exception ex)
                            {

                            }

                            // Start our periodic timers:
                            StartHeartbeatTimer();
                            Start60SecondTimer();

                            // Going
                            this.engineStarted.Invoke(this, new EventArgs());

                            break;
                        }
                }
            }
        }

        public void AddQueueMessage(Message message)
        {
            _messageQueue.AddMessage(message, false);
        }

        partial void SetDefaultSettings()
        {
            this.SetDisplayOrientation();
        }

        partial void InitializeSyncManager()
        {
        }

        partial void ShutdownSyncManager()
        {
        }

        protected virtual void OnOnStartBusyIndicator(BrivevioEventArgs e)
        {
            if (OnStartBusyIndicator != null)
            {
                OnStartBusyIndicator(this, e);
            }
        }

        protected virtual void OnOnStopBusyIndicator(EventArgs e)
        {
            if (OnStopBusyIndicator != null)
            {
                OnStopBusyIndicator(this, e);
            }
        }

        public void RaiseStartBusyIndicator(string message)
        {
            // Start our busy indicator:
            if (OnStartBusyIndicator != null)
            {
                this.OnOnStartBusyIndicator(new BrivevioEventArgs() { Message = message, State = true });
            }
        }

        public void RaiseStopBusyIndicator()
        {
            // Stop our busy indicator:
            if (OnStopBusyIndicator != null)
            {
                this.OnOnStopBusyIndicator(new EventArgs());
            }
        }

        public void SetLiveSyncConnectedClientCount(int count)
        {
            this.LiveSyncConnectedClientCount = count;
            this.liveSyncClientCountChanged?.Invoke(this, EventArgs.Empty);
        }

        public void RaisePaymentProcessorSendingData()
        {
            this.paymentProcessorSendingData?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseLiveSyncReceiveCompleted()
        {
            this.liveSyncReceiveCompleted?.Invoke(this, EventArgs.Empty);
        }

        #region Events
        private void On60SecondsTimerElapsed()
        {
            this._Log.LogDebug("heartbeat service...");
        }
        #endregion Events

        public void RefreshLoggedOnUser()
        {
            this.loggedOnUserChanged(this, new EventArgs());
        }

        public bool CanLogOnLoggedOnUser(int id, string username, string password)
        {
            var member = this._LoggedOnUserList.SingleOrDefault(i => i.Id == id);
            if (member != null)
            {
                // Does password match?
                byte[] encodedText = System.Text.Encoding.Unicode.GetBytes(username.ToUpper());
                MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
                string hashedValue = Convert.ToBase64String(provider.ComputeHash(encodedText));
                if (password.Equals(hashedValue))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        #region Profile Manager
        private void SetDisplayOrientation()
        {
        }
        #endregion Profile Manager

        #region Settings Manager
        private bool _settingsChanged;

        public async Task<PdfResult> RequestCanteenReport(DateTime reportingDate, List<bool> opt)
        {
            try
            {
                // Get tax report for kitchen & canteen separately...
                var reportResult = this.CreateCanteenReportTax(reportingDate, opt);

                return new PdfResult
                {
                    PdfReport = reportResult.PdfReport
                };
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Database Manager
        public void AddCashPayment(int memberId, uint productId, uint quantity, decimal price, string note, bool paymentProcessorOnline)
        {
            this.AddVariablePayment(memberId, productId, quantity, price, note, PaymentMethodTypes.Cash, paymentProcessorOnline);
        }

        public void AddWalletPayment(int memberId, uint productId, uint quantity, decimal price, string note, bool paymentProcessorOnline)
        {
            if (paymentProcessorOnline)
            {
                var result = this.AcceptedMollieWalletTransaction(memberId, productId, "", "", price, note);
                if (result.IsSuccess)
                {
                    this.AddVariablePayment(memberId, productId, quantity, price, note, PaymentMethodTypes.Wallet, paymentProcessorOnline);
                }
                else
                {
                    throw new Exception("Unable to accept Mollie wallet transaction. Please try again.");
                }
            }
            else
            {
                this.AddVariablePayment(memberId, productId, quantity, price, note, PaymentMethodTypes.Wallet, paymentProcessorOnline);
            }
        }
        #endregion

        #region Mail Manager
        /// <summary>
        /// Method to return a valid email service or throw error if mail client is now working.
        /// </summary>
        /// <returns></returns>
        public EmailService GetEmailService()
        {
            var service = this._emailService;

            if(service is null)
            {
                throw new ApplicationException("Mail engine is not intialized yet.");
            }
            return service;
        }
        #endregion

        #region Log Manager

        #endregion Log Manager
    }
}
