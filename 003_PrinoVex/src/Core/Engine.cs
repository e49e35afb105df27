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
using PrinoVex.Common;
using PrinoVex.Communication.Models;
using PrinoVex.Core.CoreEventArgs;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Printers.Models;
using PrinoVex.Services;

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
        private bool _MollieEnabled;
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

        /// <summary>
        /// The engine App creates: it records when the program started and prepares the parts
        /// that hold no files or connections yet.
        /// </summary>
        public Engine(DateTime startupTime) : this()
        {
            this._StartupTime = startupTime;
            this._UniqueInstanceID = Guid.NewGuid();
            this._LoggedOnUserList = [];
            this._SemaphoreSlim_DbLock = new SemaphoreSlim(1, 1);
            this._60SecondCycle = new TriggerOnDelayCompleted(60000);
            this._60SecondCycle.OnDelayCompleted += On60SecondsTimerElapsed;
            this._CtsEmailService = new CancellationTokenSource();
            this._settings = new Models.Settings();
            this._startupErrors = [];
            this._syncLock = new object();
        }

        partial void SetPredicate();
        partial void SetDefaultSettings();
        partial void InitializeSyncManager();
        partial void ShutdownSyncManager();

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
#if WINDOWS
            var version = global::Windows.ApplicationModel.Package.Current.Id.Version;
#else
            var version = typeof(Engine).Assembly.GetName().Version ?? new Version(1, 0, 0, 0);
#endif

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
        public delegate void OnStartBusyIndicatorHandler(Engine source, string title);
        public event OnStartBusyIndicatorHandler OnStartBusyIndicator;

        public delegate void OnStopBusyIndicatorHandler(Engine source, string title);
        public event OnStopBusyIndicatorHandler OnStopBusyIndicator;

        public delegate void DbStatusMessageChanged(object source, string message);
        public event DbStatusMessageChanged OnDbStatusMessageChanged;

        public delegate void EngineStarted(Engine source, EventArgs args);
        public event EngineStarted OnEngineStarted;

        public delegate void RolesChanged(Engine source, EventArgs args);
        public event RolesChanged OnRolesChanged;

        public delegate void LoggedOnUserChanged(Engine source, EventArgs args);
        public event LoggedOnUserChanged OnLoggedOnUserChanged;

        public delegate void TotalDiscoveredClientCountChanged(Engine source, EventArgs args);
        public event TotalDiscoveredClientCountChanged OnTotalDiscoveredClientCountChanged;

        public delegate void LiveSyncClientCountChanged(Engine source, EventArgs args);
        public event LiveSyncClientCountChanged OnLiveSyncClientCountChanged;

        public delegate void DeltaSyncClientCountChanged(Engine source, EventArgs args);
        public event DeltaSyncClientCountChanged OnDeltaSyncClientCountChanged;

        public delegate void PaymentProcessorClientCountChanged(Engine source, EventArgs args);
        public event PaymentProcessorClientCountChanged OnPaymentProcessorClientCountChanged;

        public delegate void LiveSyncServerClientCountChangedChanged(Engine source, EventArgs args);
        public event LiveSyncServerClientCountChangedChanged OnLiveSyncServerClientCountChanged;

        public delegate void DeltaSyncServerClientCountChanged(Engine source, EventArgs args);
        public event DeltaSyncServerClientCountChanged OnDeltaSyncServerClientCountChanged;

        public delegate void PaymentProcessorServerClientCountChanged(Engine source, EventArgs args);
        public event PaymentProcessorServerClientCountChanged OnPaymentProcessorServerClientCountChanged;

        public delegate void DeltaSyncStatusUpdateHandler(Engine source, string message);
        public event DeltaSyncStatusUpdateHandler OnDeltaSyncStatusUpdate;

        public delegate void DeltaSyncReceivingHandler(Engine source, EventArgs args);
        public event DeltaSyncReceivingHandler OnDeltaSyncReceiving;

        public delegate void DeltaSyncReceiveCompletedHandler(Engine source, EventArgs args);
        public event DeltaSyncReceiveCompletedHandler OnDeltaSyncReceiveCompleted;

        public delegate void DeltaSyncSendingHandler(Engine source, EventArgs args);
        public event DeltaSyncSendingHandler OnDeltaSyncSending;

        public delegate void DeltaSyncSendCompletedHandler(Engine source, EventArgs args);
        public event DeltaSyncSendCompletedHandler OnDeltaSyncSendCompleted;

        public delegate void LiveSyncReceivingHandler(Engine source, EventArgs args);
        public event LiveSyncReceivingHandler OnLiveSyncReceiving;

        public delegate void LiveSyncReceiveCompletedHandler(Engine source, EventArgs args);
        public event LiveSyncReceiveCompletedHandler OnLiveSyncReceiveCompleted;

        public delegate void LiveSyncSendingHandler(Engine source, EventArgs args);
        public event LiveSyncSendingHandler OnLiveSyncSending;

        public delegate void LiveSyncSendCompletedHandler(Engine source, EventArgs args);
        public event LiveSyncSendCompletedHandler OnLiveSyncSendCompleted;

        public delegate void PaymentProcessorReceivingDataHandler(Engine source, EventArgs args);
        public event PaymentProcessorReceivingDataHandler OnPaymentProcessorReceivingData;

        public delegate void PaymentProcessorReceiveCompletedHandler(Engine source, EventArgs args);
        public event PaymentProcessorReceiveCompletedHandler OnPaymentProcessorReceiveCompleted;

        public delegate void PaymentProcessorSendingDataHandler(Engine source, EventArgs args);
        public event PaymentProcessorSendingDataHandler OnPaymentProcessorSendingData;

        public delegate void PaymentProcessorSendCompletedHandler(Engine source, EventArgs args);
        public event PaymentProcessorSendCompletedHandler OnPaymentProcessorSendCompleted;

        public delegate void DatabaseReceivingDataHandler(Engine source, EventArgs args);
        public event DatabaseReceivingDataHandler OnDatabaseReceivingData;

        public delegate void DatabaseReceiveCompletedHandler(Engine source, EventArgs args);
        public event DatabaseReceiveCompletedHandler OnDatabaseReceiveCompleted;

        public delegate void DatabaseSendingDataHandler(Engine source, EventArgs args);
        public event DatabaseSendingDataHandler OnDatabaseSendingData;

        public delegate void DatabaseSendCompletedHandler(Engine source, EventArgs args);
        public event DatabaseSendCompletedHandler OnDatabaseSendCompleted;

        public delegate void WalletChanged(Engine source, Wallet wallet);
        public event WalletChanged OnWalletChanged;

        public delegate void PP_WalletChanged(Engine source, WalletEventArgs args);
        public event PP_WalletChanged On_PP_WalletChanged;

        public delegate void WalletTransactionHistoryChanged(Engine source, WalletTransactionHistoryEventArgs args);
        public event WalletTransactionHistoryChanged OnWalletTransactionHistoryChanged;

        public delegate void PP_SalesDataHistoryChanged(Engine source, SalesDataHistoryEventArgs args);
        public event PP_SalesDataHistoryChanged On_PP_SalesDataHistoryChanged;
        #endregion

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
                OnStartBusyIndicator(this, e.Message);
            }
        }

        protected virtual void OnOnStopBusyIndicator(EventArgs e)
        {
            if (OnStopBusyIndicator != null)
            {
                OnStopBusyIndicator(this, string.Empty);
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
            this.OnLiveSyncClientCountChanged?.Invoke(this, EventArgs.Empty);
        }

        public void RaisePaymentProcessorSendingData()
        {
            this.OnPaymentProcessorSendingData?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseLiveSyncReceiveCompleted()
        {
            this.OnLiveSyncReceiveCompleted?.Invoke(this, EventArgs.Empty);
        }

        #region Events
        private void On60SecondsTimerElapsed()
        {
            this._Log.LogDebug("heartbeat service...");
            this.CheckForEndOfDayAsync().Forget();
        }
        #endregion Events

        public void RefreshLoggedOnUser()
        {
            this.OnLoggedOnUserChanged(this, new EventArgs());
        }

        public bool CanLogOnLoggedOnUser(int id, string username, string password)
        {
            var member = this._LoggedOnUserList.SingleOrDefault(i => i.ID == id);
            if (member != null)
            {
                // Does password match?
                string storedPassword = Task.Run(() => this._Database.GetUserSettingsAsync(member.Lid_nr)).GetAwaiter().GetResult().PinCode;
                if (password.Equals(storedPassword))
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
    
        #region Settings keys, images, counters and the logged-on user
        public static List<string> GetMasterSettingKeys()
        {
            return
            [
                "FtpServer",
                "FtpUsername",
                "FtpPassword",
                "FtpDatabaseUploadLocation",
                "FtpSytarexUploadLocation",
                "SMTPEmailSettings",
                "BccMailServicesSettings",
                "eMailType",
                "MollieActivated",
                "MollieApiKeyTest",
                "MollieApiKeyProduction",
                "MollieWebSuccess",
                "TreasurerDefaultEmailEnabled",
                "SecretaryDefaultEmailEnabled",
                "ChairmanDefaultEmailEnabled",
                "CWandMDefaultEmailEnabled",
                "BoardDefaultEmailEnabled",
                "MembersAdminDefaultEmailEnabled",
                "TreasurerDefaultEmail",
                "SecretaryDefaultEmail",
                "ChairmanDefaultEmail",
                "CWandMDefaultEmail",
                "BoardDefaultEmail",
                "MembersAdminDefaultEmail",
                "CubName",
                "ReportRangeUsage",
            ];
        }

        /// <summary>
        /// The setting keys that are shared with the other stations (MessageQueue.UpdateSetting).
        /// </summary>
        public List<string> SettingsToSync => GetMasterSettingKeys();
        /// <summary>
        /// Read-only views over fields; callers cannot replace the key, the logger factory or the
        /// backup lock flag through these properties.
        /// </summary>
        public string MollieKey => _MollieKey;

        public ILoggerFactory LogFactory => _LogFactory;

        public bool LockoutDbForBackup { get => _lockoutDbForBackup; set => _lockoutDbForBackup = value; }
        public static ImageSource ActivationImage => ImageSource.FromFile("activation.jpg");
        private static int _LiveSyncClientDiscoveredCount { get; set; } = 0;
        private static int _DeltaSyncClientDiscoveredCount { get; set; } = 0;
        public int LiveSyncClientDiscoveredCount
        {
			get { return _LiveSyncClientDiscoveredCount; }
            // Raises OnLiveSyncClientCountChanged on every assignment, even when the new value equals the old one;
            // subscribers must tolerate repeated notifications.
            set { _LiveSyncClientDiscoveredCount = value; OnLiveSyncClientCountChanged?.Invoke(this, EventArgs.Empty); } 
        }

        public int DeltaSyncClientDiscoveredCount
        {
            get { return _DeltaSyncClientDiscoveredCount; }
            // Raises OnDeltaSyncClientCountChanged after storing, so handlers reading DeltaSyncClientDiscoveredCount see the
            // new value.
            set { _DeltaSyncClientDiscoveredCount = value; OnDeltaSyncClientCountChanged?.Invoke(this, EventArgs.Empty); }
        }
        /// <summary>
        /// Created lazily on first read; a value assigned through the setter is used instead, and a
        /// null assignment makes the next read create a new one.
        /// </summary>
        public EmailService EmailService
        {
            get
            {
                if (_emailService == null)
                    _emailService = new EmailService(App.Logger.CreateLogger<EmailService>());
                // Start runs on every read, not only after creation, so callers get a started
                // service but Start must cope with being called repeatedly.
                _emailService.StartProcessor(_CtsEmailService.Token);
                return _emailService;
            }
            set { _emailService = value; }
        }
        /// <summary>
        /// The logo shown by the application.
        /// </summary>
        public static ImageSource Logo => ImageSource.FromFile("brivevio_marine_logo.png");

        /// <summary>
        /// Shown where a member has no photo.
        /// </summary>
        public static ImageSource NoPersonImage => ImageSource.FromFile("no_person.png");

        /// <summary>
        /// Encrypts and decrypts what the program keeps in its files and queues.
        /// </summary>
        public DbSecurity DbSecurity => this._DbSecurity ??= new DbSecurity();
        /// <summary>
        /// The current version of the application.
        /// </summary>
        public string CurrentVersion => _CurrentVersion;

        /// <summary>
        /// The number of workstation clients found during discovery.
        /// </summary>
        private int _PaymentProcessorClientDiscoveredCount;
        public int PaymentProcessorClientDiscoveredCount
        {
            get => _PaymentProcessorClientDiscoveredCount;
            set => _PaymentProcessorClientDiscoveredCount = value;
        }
        /// <summary>
        /// Get the password for the database
        /// </summary>
        public string DatabasePassword => _DatabasePassword;
        public static Microsoft.Maui.Controls.ImageSource BackgroundImage => Microsoft.Maui.Controls.ImageSource.FromFile("marineschepen.jpg");
        public string? CommunicationsPassword => _CommunicationsPassword;
        /// <summary>
        /// The member logged on last; before anyone logged on, an empty member (made on first
        /// read, as a member listens to the engine and its message queue).
        /// </summary>
        public MemberData LoggedOnUser
        {
            get
            {
                lock (this._syncLock)
                {
                    if (this._LoggedOnUserList.Count == 0)
                        this._LoggedOnUserList.Add(new MemberData());
                    return this._LoggedOnUserList.Last();
                }
            }
            set
            {
                lock (this._syncLock)
                {
                    this._LoggedOnUserList.Add(value);
                }
                OnLoggedOnUserChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public void RemoveLoggedOnUser(MemberData user)
        {
            _LoggedOnUserList.Remove(user);
            OnLoggedOnUserChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    
        #region Start, stop and passwords
        /// <summary>
        /// The folder that holds the database, settings, keys and logs: Documents/Brivevio.
        /// </summary>
        public static string GetBrivevioPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Brivevio");

        public Models.Settings ClubSettings => this._settings;

        public DatabaseEngine Database => this._Database;

        /// <summary>
        /// The message queue (the sync servers and clients), made on first use.
        /// </summary>
        public MessageQueue MessageQueue => this._messageQueue ??= new MessageQueue();

        public ILogger Logger => this._Log;

        /// <summary>
        /// Created on first use, so nothing reads the database before the licence check lets App
        /// resume it.
        /// </summary>
        public VolatileDataModel VolatileData => this._NonVolatileData ??= new VolatileDataModel();

        public void SetLogFactory(ILoggerFactory loggerFactory)
        {
            this._LogFactory = loggerFactory;
            this._Log = loggerFactory.CreateLogger<Engine>();
            this._messageQueue ??= new MessageQueue();
        }

        public static void WriteLog(string message)
        {
            App.Engine._Log?.LogInformation("{Message}", message);
        }

        /// <summary>
        /// The licence decides whether the background services may run (App.OnStart, OnResume,
        /// OnSleep and StartApplication).
        /// </summary>
        public Task<bool> IsLicenseValid() => new Licensing.License().IsValid();

        /// <summary>
        /// Refreshes the communications and database passwords from their stored keys
        /// (Engine.Init); an empty key is only logged.
        /// </summary>
        public Task CommunicationsPasswordRefresh() => this.GetCommunicationsPassword();

        public Task DatabasePasswordRefresh() => this.GetDatabasePassword();

        /// <summary>
        /// Opens the encrypted database in Documents/Brivevio with the database password, once. The
        /// password is read from its stored key first: LoginPage opens the database before the
        /// engine's start reads it.
        /// </summary>
        public void InstantiateNew()
        {
            string dbFileName = Path.Combine(GetBrivevioPath, "BrivevioAdmin.db3");
            if (this._Database is not null || !File.Exists(dbFileName)) return;
            Task.Run(this.DatabasePasswordRefresh).GetAwaiter().GetResult();

            using (_SemaphoreSlim_DbLock.Lock())
            {
                this._Database = new DatabaseEngine(dbFileName, this.DatabasePassword);
                this._Database.StatusMessageChanged += (sender, e) => OnDbStatusMessageChanged?.Invoke(sender, e);
                // Its start tells whether it still needs the administration data (Engine_OnEngineStarted).
                this._Database.OnStartCompleted += (sender, e) => (this.DbStartCompleted, this.DbPrepopulateDataNeeded) = (true, e.FirstRun);
            }
        }

        public Task LoadDefaultSettings() => this.LoadSettings();

        /// <summary>
        /// Makes the member who passed the area login the logged-on user and starts the login
        /// session (Models/VolatileDataModel: 120 minutes).
        /// </summary>
        public async Task AssignLoggedOnUser(object? profile, string? accessToken)
        {
            if (profile is MemberData member && !ReferenceEquals(this.LoggedOnUser, member))
            {
                this.LoggedOnUser = member;
            }
            this.VolatileData.IsLoggedIn = true;
            await Task.CompletedTask;
        }

        public static ImageSource SettingsButtonImage => ImageSource.FromFile("settings.png");

        /// <summary>
        /// The club this installation belongs to, and this station's name.
        /// </summary>
        public record Tenant(string TenantName);
        public Tenant TenantContext => new(this.ClubSettings.Name);
        public string KioskName => Environment.MachineName;

        /// <summary>
        /// The open database file; null until the database is opened.
        /// </summary>
        public string? ConnectionInformation => this._Database is null ? null : Path.Combine(GetBrivevioPath, "BrivevioAdmin.db3");

        /// <summary>
        /// Set when the open database holds no administration data yet (a new install).
        /// </summary>
        public bool DbPrepopulateDataNeeded { get; private set; }
        public bool DbUpgradeCompleted { get; private set; }

        public async void CreateAdministrationData()
        {
            await this._Database.CreateAdministrationData();
            this.DbPrepopulateDataNeeded = false;
        }

        public async Task UpgradeDb()
        {
            await this._Database.UpgradeDb();
            this.DbUpgradeCompleted = true;
        }

        private bool DbStartCompleted;

        /// <summary>
        /// The clients connected to this station's own delta sync, live sync and payment servers.
        /// </summary>
        public int DeltaSyncServerClientCount { get; private set; }
        public int LiveSyncServerClientCount { get; private set; }
        public int PaymentProcessorServerClientCount { get; private set; }

        public bool IsApplicationShuttingDown() => this._ShutdownInitiated;

        public void SyncClientStatusUpdate(string message)
        {
            OnDeltaSyncStatusUpdate?.Invoke(this, message);
        }

        /// <summary>
        /// Stops the timers, the e-mail service and the message queue for good.
        /// </summary>
        public async Task Stop()
        {
            this._60SecondCycle.Cancel();
            this._CtsEmailService.Cancel();
            this._InternetCheck?.Dispose();
            if (this._messageQueue is not null)
                await this._messageQueue.Suspend(true);
        }

        /// <summary>
        /// Shuts the sync servers down through the message queue, then stops the engine and
        /// closes the application.
        /// </summary>
        public async Task ShutdownApplication()
        {
            this._ShutdownInitiated = true;
            App.SetShuttingDown();
            if (this._messageQueue is not null)
                await this._messageQueue.ShutdownApplication();
            await this.Stop();
            App.ExitApplication();
        }
        #endregion
    
        #region Roles and startup steps
        private bool _showUserTags;

        public bool ShowUserTags => this._showUserTags;

        public void SetStandalone(bool value) => this._isStandAlone = value;

        public void SetReportRangeUsage(bool value) => this._reportRangeUsage = value;

        public void SetShowUserTags(bool value) => this._showUserTags = value;

        /// <summary>
        /// Each role setter raises OnRolesChanged, so the pages re-read all role flags.
        /// </summary>
        public void SetAsCanteen(bool value) { this._IsCanteen = value; OnRolesChanged?.Invoke(this, EventArgs.Empty); }
        public void SetAsGunCageDisplay(bool value) { this._IsGunCageDisplay = value; OnRolesChanged?.Invoke(this, EventArgs.Empty); }
        public void SetAsWorkstation(bool value) { this._IsWorkstation = value; OnRolesChanged?.Invoke(this, EventArgs.Empty); }
        public void SetAsPaymentProcessor(bool value) { this._IsPaymentProcessor = value; OnRolesChanged?.Invoke(this, EventArgs.Empty); }
        public void SetAsGunCage(bool value) { this._isGunCage = value; OnRolesChanged?.Invoke(this, EventArgs.Empty); }
        public void SetAsAttendanceKiosk(bool value) { this._isAttendanceKiosk = value; OnRolesChanged?.Invoke(this, EventArgs.Empty); }

        private void ExceptionHandling(Exception ex)
        {
            this._Log?.LogError(ex, "{Message}", ex.Message);
        }

        /// <summary>
        /// Holds the database lock (for a backup) until UnlockDb.
        /// </summary>
        private Task LockDb() => this._SemaphoreSlim_DbLock.WaitAsync();

        private void UnlockDb() => this._SemaphoreSlim_DbLock.Release();

        private void VerifyPdfLogExportFolderExist() => Directory.CreateDirectory(Path.Combine(GetBrivevioPath, "PdfLogExport"));

        private void VerifyBackupFolderExist() => Directory.CreateDirectory(Path.Combine(GetBrivevioPath, "Backup"));

        /// <summary>
        /// The client's alarm sounds ship as MIDI files in Documents/Brivevio; a missing one is
        /// logged.
        /// </summary>
        private void VerifyMidiFileDeployed()
        {
            if (!Directory.EnumerateFiles(GetBrivevioPath, "*.mid").Any())
                this._Log?.LogWarning("No MIDI file deployed in '{Path}'.", GetBrivevioPath);
        }

        private Task VerifyDatabaseTransactionTablesAsync() => this._Database.VerifyDatabaseTransactionTablesAsync();

        private Task InitializePrinterManagerAsync() => this.InitializeLabelPrinter();

        /// <summary>
        /// Reading EmailService creates and starts the mail queue pump.
        /// </summary>
        private Task StartEmailServiceAsync()
        {
            _ = this.EmailService;
            return Task.CompletedTask;
        }

        private void VerifyInternetConnectivity()
        {
            this._InternetCheck ??= new CheckForInternetHelper();
            this._InternetCheck.UpdateInternetConnected();
            this._isInternetAvailable = this._InternetCheck.IsInternetConnected;
        }

        /// <summary>
        /// The heartbeat and the 60 second cycle are one timer (On60SecondsTimerElapsed).
        /// </summary>
        private void StartHeartbeatTimer() => this._60SecondCycle.SetDelay(60000);

        private void Start60SecondTimer() => this._60SecondCycle.SetDelay(60000);
        #endregion
    }
}
