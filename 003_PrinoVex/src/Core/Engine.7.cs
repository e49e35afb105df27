/*
 * Holds the step functions of a state-driven flow for Engine: each private static method takes
 * nextState, exitCode and resumeState by reference, and most also take the Engine to act on. A
 * step either writes nextState to pick the following step or writes exitCode to leave; 0 ends
 * normally, while 3 and 4 are other exits, and 4 also records resumeState 432. Handler add and
 * remove steps swap delegate fields with Interlocked.CompareExchange and branch on whether the
 * swap landed, so a lost race leads to a retry step. Other steps read or set engine fields, raise
 * events, walk the logged-on user list, start a PDF report and check services before use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PrinoVex.Database;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Pdf;

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        #region Events...

        /// <summary>
        /// Subscribes handler to the delegate in tor without a lock: it snapshots tor, builds the
        /// combined delegate, and CompareExchange stores it only if tor still holds the snapshot.
        /// CompareExchange returns the value it found, so a match means the swap landed (state 56);
        /// anything else means another thread changed tor first (state 55). Combine with a null
        /// original yields handler itself, so the first subscriber needs no special case.
        /// </summary>
        private static void AddPaymentProcessorClientCountChangedHandler(ref int nextState, ref int exitCode, ref int resumeState, ref PaymentProcessorClientCountChanged current, ref PaymentProcessorClientCountChanged original, ref PaymentProcessorClientCountChanged updated, Engine engine, PaymentProcessorClientCountChanged handler)
        {
            current = engine.tor;
            original = current;
            updated = (PaymentProcessorClientCountChanged)Delegate.Combine(original, handler);
            current = Interlocked.CompareExchange(ref engine.tor, updated, original);
            nextState = ReferenceEquals(current, original) ? 56 : 55;
        }

        /// <summary>
        /// Closing step of the add sequence: it only writes exitCode 0 and leaves the ref delegate
        /// locals as the swap steps set them.
        /// </summary>
        private static void EndWalletTransactionHistoryHandlerAdd(ref int nextState, ref int exitCode, ref int resumeState, ref WalletTransactionHistoryChanged current, ref WalletTransactionHistoryChanged original, ref WalletTransactionHistoryChanged updated, Engine engine, WalletTransactionHistoryChanged handler)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Lock-free unsubscribe from tpc. Delegate.Remove returns null when the last handler goes,
        /// and returns the original unchanged when handler was never added, so an absent handler
        /// still reaches the success state 125; 124 follows a lost race.
        /// </summary>
        private static void RemoveLiveSyncSendingHandler(ref int nextState, ref int exitCode, ref int resumeState, ref LiveSyncSendingHandler current, ref LiveSyncSendingHandler original, ref LiveSyncSendingHandler updated, Engine engine, LiveSyncSendingHandler handler)
        {
            current = engine.tpc;
            original = current;
            updated = (LiveSyncSendingHandler)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref engine.tpc, updated, original);
            nextState = ReferenceEquals(current, original) ? 125 : 124;
        }

        /// <summary>
        /// Retry form of the remove step. It does not re-read tok: current already holds the value
        /// returned by the failed CompareExchange, so that value becomes the new snapshot. Success
        /// goes to 17 and another lost race to 16.
        /// </summary>
        private static void RetryRemoveDbStatusMessageChangedHandler(ref int nextState, ref int exitCode, ref int resumeState, ref DbStatusMessageChanged current, ref DbStatusMessageChanged original, ref DbStatusMessageChanged updated, Engine engine, DbStatusMessageChanged handler)
        {
            original = current;
            updated = (DbStatusMessageChanged)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref engine.tok, updated, original);
            nextState = ReferenceEquals(current, original) ? 17 : 16;
        }

        /// <summary>
        /// Raises the tpe event with the engine as sender and EventArgs.Empty.
        /// </summary>
        private static void RaisePaymentProcessorReceivingData(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            // The delegate is copied to a local once, so a concurrent unsubscribe that sets tpe to
            // null between the null check and the call cannot cause a NullReferenceException.
            PaymentProcessorReceivingDataHandler handler = engine.tpe;

            if (handler == null)
            {
                exitCode = 0;
                return;
            }

            handler(engine, EventArgs.Empty);
            exitCode = 0;
        }

        /// <summary>
        /// Closing step for the RolesChanged add sequence; only exitCode is written.
        /// </summary>
        private static void EndRolesChangedHandlerAdd(ref int nextState, ref int exitCode, ref int resumeState, ref RolesChanged current, ref RolesChanged original, ref RolesChanged updated, Engine engine, RolesChanged handler)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Retries removal from too using the value observed by the last CompareExchange; 41 on
        /// success, 40 to try again. The add path for the same field uses the pair 38 and 37.
        /// </summary>
        private static void RetryRemoveTotalDiscoveredClientCountChangedHandler(ref int nextState, ref int exitCode, ref int resumeState, ref TotalDiscoveredClientCountChanged current, ref TotalDiscoveredClientCountChanged original, ref TotalDiscoveredClientCountChanged updated, Engine engine, TotalDiscoveredClientCountChanged handler)
        {
            original = current;
            updated = (TotalDiscoveredClientCountChanged)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref engine.too, updated, original);
            nextState = ReferenceEquals(current, original) ? 41 : 40;
        }

        /// <summary>
        /// Retries removal from tpa, the same field RaiseLiveSyncReceiving reads; 113 on success,
        /// 112 after another lost race.
        /// </summary>
        private static void RetryRemoveLiveSyncReceivingHandler(ref int nextState, ref int exitCode, ref int resumeState, ref LiveSyncReceivingHandler current, ref LiveSyncReceivingHandler original, ref LiveSyncReceivingHandler updated, Engine engine, LiveSyncReceivingHandler handler)
        {
            original = current;
            updated = (LiveSyncReceivingHandler)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref engine.tpa, updated, original);
            nextState = ReferenceEquals(current, original) ? 113 : 112;
        }

        /// <summary>
        /// Retries removal from tov from the last observed value; 83 on success, 82 otherwise.
        /// </summary>
        private static void RetryRemoveDeltaSyncStatusUpdateHandler(ref int nextState, ref int exitCode, ref int resumeState, ref DeltaSyncStatusUpdateHandler current, ref DeltaSyncStatusUpdateHandler original, ref DeltaSyncStatusUpdateHandler updated, Engine engine, DeltaSyncStatusUpdateHandler handler)
        {
            original = current;
            updated = (DeltaSyncStatusUpdateHandler)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref engine.tov, updated, original);
            nextState = ReferenceEquals(current, original) ? 83 : 82;
        }

        private static void RaiseLiveSyncReceiving(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            // Copied to a local before the null check for the same reason as in
            // RaisePaymentProcessorReceivingData.
            LiveSyncReceivingHandler handler = engine.tpa;

            if (handler == null)
            {
                exitCode = 0;
                return;
            }

            handler(engine, EventArgs.Empty);
            exitCode = 0;
        }

        /// <summary>
        /// First attempt to unsubscribe from tol: it reads the field fresh, unlike the retry steps;
        /// 23 when the swap lands, 22 when tol changed underneath.
        /// </summary>
        private static void RemoveEngineStartedHandler(ref int nextState, ref int exitCode, ref int resumeState, ref EngineStarted current, ref EngineStarted original, ref EngineStarted updated, Engine engine, EngineStarted handler)
        {
            current = engine.tol;
            original = current;
            updated = (EngineStarted)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref engine.tol, updated, original);
            nextState = ReferenceEquals(current, original) ? 23 : 22;
        }

        /// <summary>
        /// Retries removal from tpm; 185 on success, 184 to loop again.
        /// </summary>
        private static void RetryRemoveWalletChangedHandler(ref int nextState, ref int exitCode, ref int resumeState, ref WalletChanged current, ref WalletChanged original, ref WalletChanged updated, Engine engine, WalletChanged handler)
        {
            original = current;
            updated = (WalletChanged)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref engine.tpm, updated, original);
            nextState = ReferenceEquals(current, original) ? 185 : 184;
        }

        /// <summary>
        /// Unsubscribes from tou; 77 on success, 76 on a lost race. The matching add step routes
        /// through 74 and 73.
        /// </summary>
        private static void RemovePaymentProcessorServerClientCountChangedHandler(ref int nextState, ref int exitCode, ref int resumeState, ref PaymentProcessorServerClientCountChanged current, ref PaymentProcessorServerClientCountChanged original, ref PaymentProcessorServerClientCountChanged updated, Engine engine, PaymentProcessorServerClientCountChanged handler)
        {
            current = engine.tou;
            original = current;
            updated = (PaymentProcessorServerClientCountChanged)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref engine.tou, updated, original);
            nextState = ReferenceEquals(current, original) ? 77 : 76;
        }

        /// <summary>
        /// Closing step for the add sequence; only exitCode is written.
        /// </summary>
        private static void EndDatabaseReceivingDataHandlerAdd(ref int nextState, ref int exitCode, ref int resumeState, ref DatabaseReceivingDataHandler current, ref DatabaseReceivingDataHandler original, ref DatabaseReceivingDataHandler updated, Engine engine, DatabaseReceivingDataHandler handler)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Closing step; the handler arguments are not used.
        /// </summary>
        private static void EndDeltaSyncClientCountHandlerUpdate(ref int nextState, ref int exitCode, ref int resumeState, ref DeltaSyncClientCountChanged current, ref DeltaSyncClientCountChanged original, ref DeltaSyncClientCountChanged updated, Engine engine, DeltaSyncClientCountChanged handler)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Closing step for the remove sequence; only exitCode is written.
        /// </summary>
        private static void EndWalletTransactionHistoryHandlerRemove(ref int nextState, ref int exitCode, ref int resumeState, ref WalletTransactionHistoryChanged current, ref WalletTransactionHistoryChanged original, ref WalletTransactionHistoryChanged updated, Engine engine, WalletTransactionHistoryChanged handler)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Unsubscribes from toj, starting from a fresh read; 11 on success, 10 on a lost race.
        /// </summary>
        private static void RemoveStopBusyIndicatorHandler(ref int nextState, ref int exitCode, ref int resumeState, ref OnStopBusyIndicatorHandler current, ref OnStopBusyIndicatorHandler original, ref OnStopBusyIndicatorHandler updated, Engine engine, OnStopBusyIndicatorHandler handler)
        {
            current = engine.toj;
            original = current;
            updated = (OnStopBusyIndicatorHandler)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref engine.toj, updated, original);
            nextState = ReferenceEquals(current, original) ? 11 : 10;
        }

        /// <summary>
        /// Subscribes handler to ton; 32 when CompareExchange finds the snapshot still in place, 31
        /// when another thread changed ton first.
        /// </summary>
        private static void AddLoggedOnUserChangedHandler(ref int nextState, ref int exitCode, ref int resumeState, ref LoggedOnUserChanged current, ref LoggedOnUserChanged original, ref LoggedOnUserChanged updated, Engine engine, LoggedOnUserChanged handler)
        {
            current = engine.ton;
            original = current;
            updated = (LoggedOnUserChanged)Delegate.Combine(original, handler);
            current = Interlocked.CompareExchange(ref engine.ton, updated, original);
            nextState = ReferenceEquals(current, original) ? 32 : 31;
        }

        /// <summary>
        /// Closing step; only exitCode is written.
        /// </summary>
        private static void EndDbStatusMessageHandlerAdd(ref int nextState, ref int exitCode, ref int resumeState, ref DbStatusMessageChanged current, ref DbStatusMessageChanged original, ref DbStatusMessageChanged updated, Engine engine, DbStatusMessageChanged handler)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Closing step; only exitCode is written.
        /// </summary>
        private static void EndLiveSyncReceivingHandlerUpdate(ref int nextState, ref int exitCode, ref int resumeState, ref LiveSyncReceivingHandler current, ref LiveSyncReceivingHandler original, ref LiveSyncReceivingHandler updated, Engine engine, LiveSyncReceivingHandler handler)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Closing step; only exitCode is written.
        /// </summary>
        private static void EndWalletChangedHandlerUpdate(ref int nextState, ref int exitCode, ref int resumeState, ref WalletChanged current, ref WalletChanged original, ref WalletChanged updated, Engine engine, WalletChanged handler)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Unsubscribes from toq; 53 on success, 52 when the field changed between the read and the
        /// swap.
        /// </summary>
        private static void RemoveDeltaSyncClientCountChangedHandler(ref int nextState, ref int exitCode, ref int resumeState, ref DeltaSyncClientCountChanged current, ref DeltaSyncClientCountChanged original, ref DeltaSyncClientCountChanged updated, Engine engine, DeltaSyncClientCountChanged handler)
        {
            current = engine.toq;
            original = current;
            updated = (DeltaSyncClientCountChanged)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref engine.toq, updated, original);
            nextState = ReferenceEquals(current, original) ? 53 : 52;
        }

        /// <summary>
        /// Subscribes to too; 38 on success, 37 on a lost race.
        /// </summary>
        private static void AddTotalDiscoveredClientCountChangedHandler(ref int nextState, ref int exitCode, ref int resumeState, ref TotalDiscoveredClientCountChanged current, ref TotalDiscoveredClientCountChanged original, ref TotalDiscoveredClientCountChanged updated, Engine engine, TotalDiscoveredClientCountChanged handler)
        {
            current = engine.too;
            original = current;
            updated = (TotalDiscoveredClientCountChanged)Delegate.Combine(original, handler);
            current = Interlocked.CompareExchange(ref engine.too, updated, original);
            nextState = ReferenceEquals(current, original) ? 38 : 37;
        }

        /// <summary>
        /// Subscribes to tpe, the field RaisePaymentProcessorReceivingData invokes; 134 on success,
        /// 133 on a lost race.
        /// </summary>
        private static void AddPaymentProcessorReceivingDataHandler(ref int nextState, ref int exitCode, ref int resumeState, ref PaymentProcessorReceivingDataHandler current, ref PaymentProcessorReceivingDataHandler original, ref PaymentProcessorReceivingDataHandler updated, Engine engine, PaymentProcessorReceivingDataHandler handler)
        {
            current = engine.tpe;
            original = current;
            updated = (PaymentProcessorReceivingDataHandler)Delegate.Combine(original, handler);
            current = Interlocked.CompareExchange(ref engine.tpe, updated, original);
            nextState = ReferenceEquals(current, original) ? 134 : 133;
        }

        /// <summary>
        /// Retries removal from tom. It routes to the same 29 and 28 pair as
        /// RemoveRolesChangedHandler, so repeated lost races keep returning to this retry step
        /// until a swap lands.
        /// </summary>
        private static void RetryRemoveRolesChangedHandler(ref int nextState, ref int exitCode, ref int resumeState, ref RolesChanged current, ref RolesChanged original, ref RolesChanged updated, Engine engine, RolesChanged handler)
        {
            original = current;
            updated = (RolesChanged)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref engine.tom, updated, original);
            nextState = ReferenceEquals(current, original) ? 29 : 28;
        }

        /// <summary>
        /// Retries adding to tpi from the last observed value; 158 on success, 157 again. Removal
        /// from the same field uses 161 and 160.
        /// </summary>
        private static void RetryAddDatabaseReceivingDataHandler(ref int nextState, ref int exitCode, ref int resumeState, ref DatabaseReceivingDataHandler current, ref DatabaseReceivingDataHandler original, ref DatabaseReceivingDataHandler updated, Engine engine, DatabaseReceivingDataHandler handler)
        {
            original = current;
            updated = (DatabaseReceivingDataHandler)Delegate.Combine(original, handler);
            current = Interlocked.CompareExchange(ref engine.tpi, updated, original);
            nextState = ReferenceEquals(current, original) ? 158 : 157;
        }

        /// <summary>
        /// First remove attempt on tom: it reads tom fresh before the swap, which is the only
        /// difference from RetryRemoveRolesChangedHandler.
        /// </summary>
        private static void RemoveRolesChangedHandler(ref int nextState, ref int exitCode, ref int resumeState, ref RolesChanged current, ref RolesChanged original, ref RolesChanged updated, Engine engine, RolesChanged handler)
        {
            current = engine.tom;
            original = current;
            updated = (RolesChanged)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref engine.tom, updated, original);
            nextState = ReferenceEquals(current, original) ? 29 : 28;
        }

        /// <summary>
        /// Subscribes to tou; 74 on success, 73 on a lost race.
        /// </summary>
        private static void AddPaymentProcessorServerClientCountChangedHandler(ref int nextState, ref int exitCode, ref int resumeState, ref PaymentProcessorServerClientCountChanged current, ref PaymentProcessorServerClientCountChanged original, ref PaymentProcessorServerClientCountChanged updated, Engine engine, PaymentProcessorServerClientCountChanged handler)
        {
            current = engine.tou;
            original = current;
            updated = (PaymentProcessorServerClientCountChanged)Delegate.Combine(original, handler);
            current = Interlocked.CompareExchange(ref engine.tou, updated, original);
            nextState = ReferenceEquals(current, original) ? 74 : 73;
        }

        /// <summary>
        /// Closing step; only exitCode is written.
        /// </summary>
        private static void EndLiveSyncSendingHandlerUpdate(ref int nextState, ref int exitCode, ref int resumeState, ref LiveSyncSendingHandler current, ref LiveSyncSendingHandler original, ref LiveSyncSendingHandler updated, Engine engine, LiveSyncSendingHandler handler)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Closing step; only exitCode is written.
        /// </summary>
        private static void EndTotalDiscoveredClientCountHandlerUpdate(ref int nextState, ref int exitCode, ref int resumeState, ref TotalDiscoveredClientCountChanged current, ref TotalDiscoveredClientCountChanged original, ref TotalDiscoveredClientCountChanged updated, Engine engine, TotalDiscoveredClientCountChanged handler)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Closing step for the remove sequence; only exitCode is written.
        /// </summary>
        private static void EndDbStatusMessageHandlerRemove(ref int nextState, ref int exitCode, ref int resumeState, ref DbStatusMessageChanged current, ref DbStatusMessageChanged original, ref DbStatusMessageChanged updated, Engine engine, DbStatusMessageChanged handler)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Retries removal from tpi; 161 on success, 160 after another lost race.
        /// </summary>
        private static void RetryRemoveDatabaseReceivingDataHandler(ref int nextState, ref int exitCode, ref int resumeState, ref DatabaseReceivingDataHandler current, ref DatabaseReceivingDataHandler original, ref DatabaseReceivingDataHandler updated, Engine engine, DatabaseReceivingDataHandler handler)
        {
            original = current;
            updated = (DatabaseReceivingDataHandler)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref engine.tpi, updated, original);
            nextState = ReferenceEquals(current, original) ? 161 : 160;
        }

        #endregion

        #region Proeprties...

        /// <summary>
        /// Returns tqa as is and ends the step.
        /// </summary>
        private static bool GetStatusFlag(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            bool value = engine.tqa;
            exitCode = 0;
            return value;
        }

        private static string GetLoggingFolder(ref int nextState, ref int exitCode, ref int resumeState, ref string folder)
        {
            // The folder sits under the user's Documents directory, as Documents/Brivevio/Logging.
            // The Exists check selects the next state, so a missing folder is routed to a separate
            // state and not treated as ready.
            folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Brivevio", "Logging");
            nextState = Directory.Exists(folder) ? 270 : 269;
            // Returns null; the path reaches the caller only through the ref parameter folder.
            return null;
        }

        /// <summary>
        /// Stores the flag and then raises the RolesChanged delegate held in tom, the same field
        /// the RolesChanged add and remove steps swap. The event fires on every call, even when the
        /// new value equals the old one.
        /// </summary>
        private static void SetIsGunCageDisplay(ref int nextState, ref int exitCode, ref int resumeState, Engine engine, bool isGunCageDisplay)
        {
            engine._IsGunCageDisplay = isGunCageDisplay;
            // Copied to a local so a concurrent unsubscribe cannot null the delegate between the
            // check and the call.
            RolesChanged handler = engine.tom;

            if (handler == null)
            {
                exitCode = 0;
                return;
            }

            handler(engine, EventArgs.Empty);
            exitCode = 0;
        }

        private static bool IsShutdownInitiated(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            bool value = engine._ShutdownInitiated;
            exitCode = 0;
            return value;
        }

        /// <summary>
        /// Replaces the engine's data model with a new, empty VolatileDataModel and returns that
        /// new instance; the previous instance is no longer referenced by the engine.
        /// </summary>
        private static VolatileDataModel ResetNonVolatileData(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            engine._NonVolatileData = new VolatileDataModel();
            VolatileDataModel value = engine._NonVolatileData;
            exitCode = 0;
            return value;
        }

        /// <summary>
        /// Stores the list reference itself, so later changes made by the caller to that list are
        /// visible through tqg.
        /// </summary>
        private static void SetStringList(ref int nextState, ref int exitCode, ref int resumeState, Engine engine, List<string> value)
        {
            engine.tqg = value;
            exitCode = 0;
        }

        private static Settings GetSettings(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            Settings value = engine.tqh;
            exitCode = 0;
            return value;
        }

        /// <summary>
        /// The factory must be stored before the logger is built from it; the resulting _Log is
        /// what StoreCommunicationsPassword checks, so until this runs that step takes its
        /// no-logger branch.
        /// </summary>
        private static void SetLoggerFactory(ref int nextState, ref int exitCode, ref int resumeState, Engine engine, ILoggerFactory loggerFactory)
        {
            engine._LogFactory = loggerFactory;
            engine._Log = engine._LogFactory.CreateLogger<Engine>();
            exitCode = 0;
        }

        /// <summary>
        /// Returns the same list instance held in tqg, not a copy, so callers that modify it change
        /// the engine's list.
        /// </summary>
        private static List<string> GetStringList(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            List<string> value = engine.tqg;
            exitCode = 0;
            return value;
        }

        /// <summary>
        /// Returns the value of the ref argument; the argument itself is not modified.
        /// </summary>
        private static string ReturnText(ref int nextState, ref int exitCode, ref int resumeState, ref string text)
        {
            string value = text;
            exitCode = 0;
            return value;
        }

        /// <summary>
        /// Runs engine.tqj on the thread pool and blocks the calling thread until it finishes.
        /// Because of Wait, an exception thrown there surfaces here wrapped in an
        /// AggregateException. _Database is read only after the wait returns.
        /// </summary>
        private static DatabaseEngine ISOEncodingStartEvent(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            Task.Run(engine.tqj).Wait();
            var value = engine._Database;
            exitCode = 0;
            return value;
        }

        /// <summary>
        /// Stores the integer in tpx and ends the step.
        /// </summary>
        private static void InternalTaskOptionsgetIsServerGC(ref int nextState, ref int exitCode, ref int resumeState, Engine engine, int value)
        {
            engine.tpx = value;
            exitCode = 0;
        }

        private static bool GetSecondStatusFlag(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            bool value = engine.tqi;
            exitCode = 0;
            return value;
        }

        private static DbSecurity GetDbSecurity(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            DbSecurity value = engine._DbSecurity;
            exitCode = 0;
            return value;
        }

        /// <summary>
        /// Returns the instance held in tqe itself, so every caller receives the same object.
        /// </summary>
        private static object GetSyncObject(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            object value = engine.tqe;
            exitCode = 0;
            return value;
        }

        /// <summary>
        /// Stores the flag in tqc and ends the step.
        /// </summary>
        private static void ExistsUnsafeToString(ref int nextState, ref int exitCode, ref int resumeState, Engine engine, bool value)
        {
            engine.tqc = value;
            exitCode = 0;
        }

        /// <summary>
        /// Builds a new image source from the file name on every call; the file is not opened here.
        /// </summary>
        private static Microsoft.Maui.Controls.ImageSource RuntimeMethodHandleSetImplementationFlags(ref int nextState, ref int exitCode, ref int resumeState)
        {
            var value = Microsoft.Maui.Controls.ImageSource.FromFile("shopping_basket.png");
            exitCode = 0;
            return value;
        }

        /// <summary>
        /// Stores the flag in tqf and ends the step.
        /// </summary>
        private static void BadImageFormatExceptionCreateCopy(ref int nextState, ref int exitCode, ref int resumeState, Engine engine, bool value)
        {
            engine.tqf = value;
            exitCode = 0;
        }

        /// <summary>
        /// Stores the integer in tpr and ends the step.
        /// </summary>
        private static void SetCounterValue(ref int nextState, ref int exitCode, ref int resumeState, Engine engine, int value)
        {
            engine.tpr = value;
            exitCode = 0;
        }

        /// <summary>
        /// Returns the ref argument's value unchanged.
        /// </summary>
        private static string FileStreamReadWriteTaskHashMembershipCondition(ref int nextState, ref int exitCode, ref int resumeState, ref string value)
        {
            string result = value;
            exitCode = 0;
            return result;
        }

        #endregion

        #region Methods...

        /// <summary>
        /// Terminal step that only writes exitCode 0; CompleteEmptyStep and FinishStep below have
        /// the same body.
        /// </summary>
        private static void CompleteStep(ref int nextState, ref int exitCode, ref int resumeState)
        {
            exitCode = 0;
        }

        private static void CompleteEmptyStep(ref int nextState, ref int exitCode, ref int resumeState)
        {
            exitCode = 0;
        }

        private static void FinishStep(ref int nextState, ref int exitCode, ref int resumeState)
        {
            exitCode = 0;
        }

        /// <summary>
        /// The enumerator is taken by ref because List&lt;T&gt;.Enumerator is a struct: a copy
        /// would advance separately and lose the position. MoveNext returning true leads to 331,
        /// the end of the list to 333. MoveNext throws InvalidOperationException if
        /// _LoggedOnUserList was changed after enumeration began.
        /// </summary>
        private static void MoveToNextLoggedOnUser(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<MemberData>.Enumerator enumerator, Engine engine)
        {
            nextState = enumerator.MoveNext() ? 331 : 333;
        }

        /// <summary>
        /// Starts the walk over _LoggedOnUserList by storing its enumerator in the caller's ref
        /// local, then moves to state 330.
        /// </summary>
        private static void StartLoggedOnUserEnumeration(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<MemberData>.Enumerator enumerator, Engine engine)
        {
            enumerator = engine._LoggedOnUserList.GetEnumerator();
            nextState = 330;
        }

        /// <summary>
        /// The report steps share one long parameter list so the dispatcher can pass the same ref
        /// locals to each of them. This one sets the result to an empty string and leaves with
        /// exitCode 4, recording 432 in resumeState; the null return value is not the result.
        /// </summary>
        private static string ClearReportResult(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref string reportPath, ref PdfDocument document, ref FileStream inputStream, ref FileStream outputStream, ref Stream[] streams, ref object[] items, ref FileStream fileStream, ref Exception error, ref string result, string folder, string fileName, string title, ref DateTime reportDate, Engine engine)
        {
            result = string.Empty;
            exitCode = 4;
            resumeState = 432;
            return null;
        }

        /// <summary>
        /// Creates the Syncfusion PdfDocument held in the shared document local, then moves to
        /// state 409.
        /// </summary>
        private static string CreateReportDocument(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref string reportPath, ref PdfDocument document, ref FileStream inputStream, ref FileStream outputStream, ref Stream[] streams, ref object[] items, ref FileStream fileStream, ref Exception error, ref string result, string folder, string fileName, string title, ref DateTime reportDate, Engine engine)
        {
            document = new PdfDocument();
            nextState = 409;
            return null;
        }

        /// <summary>
        /// Leaves the report flow with exitCode 3 without touching the shared streams or document.
        /// </summary>
        private static string LeaveReport(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref string reportPath, ref PdfDocument document, ref FileStream inputStream, ref FileStream outputStream, ref Stream[] streams, ref object[] items, ref FileStream fileStream, ref Exception error, ref string result, string folder, string fileName, string title, ref DateTime reportDate, Engine engine)
        {
            exitCode = 3;
            return null;
        }

        /// <summary>
        /// Disposes fileStream and then leaves with exitCode 3, like LeaveReport. A null fileStream
        /// would throw NullReferenceException before exitCode is set.
        /// </summary>
        private static string DisposeReportFileAndLeave(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref string reportPath, ref PdfDocument document, ref FileStream inputStream, ref FileStream outputStream, ref Stream[] streams, ref object[] items, ref FileStream fileStream, ref Exception error, ref string result, string folder, string fileName, string title, ref DateTime reportDate, Engine engine)
        {
            fileStream.Dispose();
            exitCode = 3;
            return null;
        }

        /// <summary>
        /// Turns a null from GetDatabase into an ApplicationException, so callers that receive a
        /// value with exitCode 0 can rely on it being non-null.
        /// </summary>
        private static DatabaseEngine GetDatabaseOrThrow(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            DatabaseEngine database = engine.GetDatabase();

            if (database == null)
            {
                throw new ApplicationException("Database returned null.");
            }

            exitCode = 0;
            return database;
        }

        /// <summary>
        /// Branches on whether the message queue exists: 308 when null, 309 otherwise.
        /// </summary>
        private static void CheckMessageQueue(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            nextState = engine._messageQueue == null ? 308 : 309;
        }

        /// <summary>
        /// Branches on whether the email service exists: 312 when null, 313 otherwise.
        /// </summary>
        private static void CheckEmailService(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            nextState = engine._emailService == null ? 312 : 313;
        }

        /// <summary>
        /// Requires the logger created by SetLoggerFactory: without it the step goes to 250 and the
        /// password is not stored.
        /// </summary>
        private static void StoreCommunicationsPassword(ref int nextState, ref int exitCode, ref int resumeState, string password, Engine engine)
        {
            ILogger<Engine> log = engine._Log;

            if (log == null)
            {
                nextState = 250;
                return;
            }

            log.LogInformation("Password being set is smaller then 10 characters.");
            // The password is stored before the encryption test, so it stays in
            // _CommunicationsPassword even when the test fails.
            engine._CommunicationsPassword = password;
            // Round-trips a fixed test string through BrivevioCrypto with the new password; 252
            // when the test returns true, 251 when it returns false.
            nextState = BrivevioCrypto.EncryptDecryptDataTest("SomeTestData", password) ? 252 : 251;
        }

        #endregion
    }
}
