using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using ZaldaVexDevices;
using PrinoVex.Helpers.Models;
using Syncfusion.Pdf.Interactive;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using static PrinoVex.Database.Models.Status;
using static PrinoVex.Database.Models.WalletTransaction;
using static ZaldaVexDevices.Helpers;
using Syncfusion.Maui.Core.Primitives;
using System.Linq;
using Microsoft.Maui.ApplicationModel;
#if WINDOWS
using Microsoft.Windows.ApplicationModel.Resources;
#endif
#if ANDROID
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Provider;
using Java.IO;
using Javax.Security.Auth;
using Xamarin.Google.Crypto.Tink.Shaded.Protobuf;
using Java.Time.Format;
#endif
#if IOS
using UIKit;
using Foundation;
using CoreGraphics;
using CoreText;
using Microsoft.Maui.Controls.PlatformConfiguration;
#endif

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        
        #region Events
        public delegate void OnStopBusyIndicatorHandler(object sender, EventArgs e);
        public delegate void EngineStarted(object sender, EventArgs e);
        public delegate void LoggedOnUserChanged(object sender, EventArgs e);
        #endregion

        #region TCP send and receive events
        /// <summary>
        /// TCP Client connection number event handling deltasync
        /// </summary>        
        public delegate void DeltaSyncClientCountChanged(object sender, EventArgs e);
        public delegate void LiveSyncServerClientCountChangedChanged(object sender, EventArgs e);
        public delegate void DeltaSyncServerClientCountChanged(object sender, EventArgs e);

        public delegate void DeltaSyncReceivingHandler(object sender, EventArgs e);
        public delegate void DeltaSyncReceiveCompletedHandler(object sender, EventArgs e);
        public delegate void DeltaSyncSendCompletedHandler(object sender, EventArgs e);

        public delegate void LiveSyncReceivingHandler(object sender, EventArgs e);
        public delegate void LiveSyncReceiveCompletedHandler(object sender, EventArgs e);
        public delegate void LiveSyncSendCompletedHandler(object sender, EventArgs e);

        /// <summary>
        /// TCP Client connection number event handling paymentproccesor
        /// </summary>
        public delegate void PaymentProcessorClientCountChanged(object sender, EventArgs e);

        public delegate void PaymentProcessorSendingDataHandler(object sender, EventArgs e);
        public delegate void PaymentProcessorSendCompletedHandler(object sender, EventArgs e);
        #endregion        

        #region database events
        public delegate void DatabaseReceivingDataHandler(object sender, EventArgs e);
        public delegate void DatabaseReceiveCompletedHandler(object sender, EventArgs e);

        public delegate void DatabaseSendingDataHandler(object sender, EventArgs e);
        public delegate void DatabaseSendCompletedHandler(object sender, EventArgs e);
        #endregion

        #region Wallet Change Event
        public delegate void WalletChanged(object sender, EventArgs e);
        #endregion

        #region Properties        
        public static Microsoft.Maui.Controls.ImageSource MemberCardImage => Microsoft.Maui.Controls.ImageSource.FromFile("address_card_duotone_solid.png");


        public static Microsoft.Maui.Controls.ImageSource OkIcon => Microsoft.Maui.Controls.ImageSource.FromFile("ok_icon.png");

        public bool IsStandAlone => _isStandAlone;

        public bool IsWorkstation => _IsWorkstation;

        public bool IsPaymentProcessor => _IsPaymentProcessor;


        public bool ReportRangeUsage
        {
            set => _reportRangeUsage = value;
        }

        public bool LockoutDbForBackup
        {
            set => _lockoutDbForBackup = value;
        }

        public int ClientCount
        {
            set => tpt = value;
        }

        public bool StatusFlag
        {
            set => tqi = value;
        }

        #endregion


        #region Logged on users
        public MemberData AddLoggedOnUser()
        {
            _LoggedOnUserList.Add(new MemberData());
            return _LoggedOnUserList.Last();
        }

        #endregion

        #region Database security
        public PrinoVex.Database.DbSecurity CreateDbSecurity()
        {
            _DbSecurity = new PrinoVex.Database.DbSecurity();
            return _DbSecurity;
        }
        #endregion

        #region Event raisers
        public void UpdateLiveSyncServerClientCount(int count)
        {
            LiveSyncServerClientCount = count;
            tos?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseDatabaseReceivingData()
        {
            tpi?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseLiveSyncSendCompleted()
        {
            tpd?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseDeltaSyncSendCompleted()
        {
            toz?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Attendance kiosk        
        public bool IsAttendanceKiosk => _isAttendanceKiosk;
        #endregion        
    }
}
