/*
 * Holds the shared state of the partial DatabaseEngine class. It has fixed status and line-item
 * text constants, an async SQLite connection with its connection string, version fields, and
 * cached weapon and caliber type records. There is one private delegate field per change
 * notification, and a concurrent table of lock owners. Readonly fields can be set only during
 * construction.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading;

using PrinoVex.Database.Models;
using PrinoVex.Database.Options;
using PrinoVex.Models;

using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// Public constants are compiled into calling assemblies, so changing a value needs those
        /// callers rebuilt to see it.
        /// </summary>
        public const string constAangemeld = "Aangemeld";
        public const string constAfgemeld = "Afgemeld";
        public const string constNietAangemeld = "Niet aangemeld";
        public const string constCashSkimmedLineItemName = "!!Kas afgeroomd!!";

        #region Instance Level Variables

        /// <summary>
        /// Readonly, so once assigned at construction the same Semaphore instance stays for the
        /// engine's lifetime.
        /// </summary>
        private readonly Semaphore _DbWriteSemaphore;

        private StartCompleted _onStartCompleted;
        private DatabaseShutdownHandler _onDatabaseShutdown;
        private DbIsObsoleteHandler _onDbIsObsolete;
        private AttendanceChanged _onAttendanceChanged;
        private WeaponsChanged _onWeaponsChanged;
        private TargetsChanged _onTargetsChanged;
        private AmmunitionChanged _onAmmunitionChanged;
        private SalesDataChanged _onSalesDataChanged;
        private CanteenItemsChanged _onCanteenItemsChanged;
        private WeaponsHandoutHistoryChanged _onWeaponsHandoutHistoryChanged;
        private StatusMessageChangedHandler _onStatusMessageChanged;
        private SytarexResultsChanged _onSytarexResultsChanged;
        private GuestsChangedHandler _onGuestsChanged;
        private UserTagTypeChangedHandler _onUserTagTypeChanged;
        private UserTagChangedHandler _onUserTagChanged;
        private OnSettingsChangedHandler _onSettingsChanged;
        public bool Healthy;
        public string ErrorList;

        private readonly int majorVersion;
        private readonly int minorVersion;
        private readonly int maintenanceVersion;
        private readonly int hotFixVersion;
        /// <summary>
        /// Fixed GUID with every hex digit F, parsed once per engine instance.
        /// </summary>
        private readonly Guid _SystemRowGuid = Guid.Parse("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF");
        private DatabaseVersion _CurrentDataModelVersion;
        private readonly SQLiteAsyncConnection _database;
        private readonly SQLiteConnectionString _DatabaseConnectionString;
        private bool _DatabaseUpgraded;
        private bool _RequiresDataPopulation;
        private readonly ILogger<DatabaseEngine> _Log;
        private WeaponTypes _rifle;
        private WeaponTypes _pistol;
        private WeaponTypes _revolver;
        private CaliberTypes _SmallCaliber;
        private CaliberTypes _LargeCaliber;

        public class LockEntry
        {
            public string LockOwner { get; set; } = "";
            /// <summary>
            /// Defaults to local time taken when the entry is created, not when it is added to the
            /// dictionary.
            /// </summary>
            public DateTime LockTime { get; set; } = DateTime.Now;
        }

        public bool DatabaseLocked { get; set; }
        /// <summary>
        /// Starts empty through the collection expression; the concurrent dictionary lets several
        /// threads add or remove owners without extra locking, one entry per key.
        /// </summary>
        public System.Collections.Concurrent.ConcurrentDictionary<string, LockEntry> LockOwners { get; set; } = [];
        public int _TryCount = 0;

        #endregion Instance Level Variables
    }
}
