/*
 * Exposes the engine's notification surface, some status counters and a few fixed UI values. Most
 * events use explicit add and remove accessors that combine handlers into private delegate fields
 * such as tol, ton or tov. Engine raises an event by invoking that field, as
 * OnDeltaSyncStatusUpdate does with tov. A few events are field-like instead and keep their own
 * delegate.
 */
using Biometric;
using Camera.MAUI;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Controls.CustomGrid.Events;
using PrinoVex.Core.Models;
using PrinoVex.Core.UpdateAppPackage;
using PrinoVex.Database;
using PrinoVex.Database.ExternalModels;
using PrinoVex.Database.ExternalModels.Documents;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Models.Cultures;
using PrinoVex.Reporting.DataSets;
using PrinoVex.Views.Controls;
using PrinoVex.Views.Controls.BRIVEVIOAadministratie;
using ExtendedQRCodeLib;
using Makaretu.Dns;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Microsoft.Maui.Animations;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using NetCalculator;
using NetMQ;
using Newtonsoft.Json;
using Plugin.Maui.Biometric;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Picker;
using Syncfusion.Maui.PopupView;
using System.Collections.Concurrent;
using System.Diagnostics.Eventing.Reader;
using System.Diagnostics.Tracing;
using System.Drawing;
using System.Drawing.Printing;
using System.IO.Compression;
using System.Linq;
using System.Media;
using System.Net.Http;
using System.Net.Sockets;
using System.Windows.Forms;
using static PrinoVex.Core.Models.KernelHelpers;
using static PrinoVex.Core.Models.Mandatory;
using static PrinoVex.Core.Models.SerialPortManager;
using static PrinoVex.Core.Models.TracingHeadFields;
using static PrinoVex.Core.RFIDcardReader;
using static PrinoVex.Core.RFIDcardReader.SavingValue;
using static PrinoVex.SalesDataHistory;
using static PrinoVex.Views.SettingsForm;
using static Syncfusion.Maui.Core.Internals.NumericValue;
using static System.Collections.Specialized.BitVector32;
using static System.Net.Mime.MediaTypeNames;
using Binding = Microsoft.Maui.Controls.Binding;
using Bindings = PrinoVex.Core.Models.Bindings;
using DataTable = System.Data.DataTable;
using DataTransferMode = PrinoVex.Core.SerialPortGateway.DataTransferMode;
using Grid = Microsoft.Maui.Controls.Grid;
using Image = Microsoft.Maui.Controls.Image;
using ListView = Syncfusion.Maui.ListView.SfListView;
using PackageInfo = Microsoft.Maui.ApplicationModel.PackageInfo;
using SalesDataDetail = PrinoVex.Database.Models.SalesDataDetail;
using SLib = PrinoVex.Core.Models.SLib;
using Task = System.Threading.Tasks.Task;
using TextAlignment = Microsoft.Maui.TextAlignment;

namespace PrinoVex.Core
{
    partial class Engine
    {
        #region Events
        /// <summary>
        /// Each accessor here only combines or removes the handler on its named field. Subscribing
        /// the same handler twice adds it twice, and one removal takes off the last copy.
        /// </summary>
        public event EngineStarted engineStarted { add { tol += value; } remove { tol -= value; } }
        /// <summary>
        /// A field-like event stores its own subscribers. The C# language lets only code inside
        /// Engine raise it.
        /// </summary>
        public event DatabaseReceiveCompletedHandler databaseReceiveCompleted;
        public event LoggedOnUserChanged loggedOnUserChanged { add { ton += value; } remove { ton -= value; } }
        public event DeltaSyncServerClientCountChanged deltaSyncServerClientCountChanged { add { tot += value; } remove { tot -= value; } }
        public event OnStartBusyIndicatorHandler onStartBusyIndicator { add { toi += value; } remove { toi -= value; } }

        /// <summary>
        /// This is the event that OnDeltaSyncStatusUpdate raises through tov.
        /// </summary>
        public event DeltaSyncStatusUpdateHandler deltaSyncStatusUpdate { add { tov += value; } remove { tov -= value; } }

        public event DeltaSyncReceivingHandler deltaSyncReceiving { add { tow += value; } remove { tow -= value; } }
        public event DeltaSyncReceiveCompletedHandler deltaSyncReceiveCompleted { add { tox += value; } remove { tox -= value; } }

        public event DeltaSyncSendingHandler deltaSyncSending { add { toy += value; } remove { toy -= value; } }
        public event DeltaSyncSendCompletedHandler deltaSyncSendCompleted { add { toz += value; } remove { toz -= value; } }

        public event LiveSyncReceivingHandler liveSyncReceiving { add { tpa += value; } remove { tpa -= value; } }
        public event LiveSyncSendCompletedHandler liveSyncSendCompleted { add { tpd += value; } remove { tpd -= value; } }

        public event PaymentProcessorReceivingDataHandler paymentProcessorReceivingData { add { tpe += value; } remove { tpe -= value; } }
        public event PaymentProcessorSendingDataHandler paymentProcessorSendingData { add { tpg += value; } remove { tpg -= value; } }
        /// <summary>
        /// Field-like like databaseReceiveCompleted, unlike the accessor-backed payment events next
        /// to it.
        /// </summary>
        public event PaymentProcessorSendCompletedHandler paymentProcessorSendCompleted;

        public event DatabaseSendCompletedHandler databaseSendCompleted { add { tpl += value; } remove { tpl -= value; } }

        public event WalletChanged walletChanged { add { tpm += value; } remove { tpm -= value; } }

        public event WalletTransactionHistoryChanged walletTransactionHistoryChanged { add { tpo += value; } remove { tpo -= value; } }

        /// <summary>
        /// Setting TotalDiscoveredClientCount does not raise this event, so whatever updates the
        /// count must raise it separately.
        /// </summary>
        public event TotalDiscoveredClientCountChanged totalDiscoveredClientCountChanged;

        #endregion

        #region Properties
        /// <summary>
        /// These counters are plain pass-throughs to their fields, with no validation, locking or
        /// change notification.
        /// </summary>
        public int TotalDiscoveredClientCount { get => tpq; set => tpq = value; }
        public int TotalLiveSyncCloseAppCount { get => tpv; set => tpv = value; }
        public int TotalLiveSyncReceivedDataCount { get => tpx; set => tpx = value; }
        public int TotalLiveSyncSendCompletedCount { get => tpz; set => tpz = value; }


        /// <summary>
        /// Fixed at false, so any branch that tests it for true never runs.
        /// </summary>
        public bool IsMobilePlatform => false;

        /// <summary>
        /// Returns the second-to-last entry of _LoggedOnUserList. With three entries it reads index
        /// 1. With fewer than two entries, ElementAt is given an index of -1 or 0 on a short list
        /// and throws ArgumentOutOfRangeException.
        /// </summary>
        public MemberData PreviousLoggedOnUser => _LoggedOnUserList.ElementAt(_LoggedOnUserList.Count - 2);

        /// <summary>
        /// These are expression-bodied, so every read calls ImageSource.FromFile again and returns
        /// a new source object.
        /// </summary>
        public static ImageSource MenuImage => ImageSource.FromFile("menu.png");
        public static ImageSource ShoppingBasketImage => ImageSource.FromFile("shopping_basket.png");
        #endregion

        #region Methods
        /// <summary>
        /// Forwards status text to deltaSyncStatusUpdate subscribers, with this engine as the
        /// sender.
        /// </summary>
        private void OnDeltaSyncStatusUpdate(string status)
        {
            // The null-conditional operator reads tov once. It does nothing when there are no
            // subscribers, and it cannot fail if a handler unsubscribes between the check and the
            // call.
            tov?.Invoke(this, status);
        }
        #endregion
    }



}
