/*
 * Holds single-step helpers of Engine, each sharing the nextState, exitCode and resumeState
 * reference parameters. Through these a step either picks the next state to run or ends with an
 * exit code. Most steps add or remove event handlers without locks: a Begin step reads the handler
 * field and tries Interlocked.CompareExchange, a Retry step tries again from the value that
 * exchange returned, and a Complete step only reports success. Other steps raise events from a
 * local copy of a handler field, read or store Engine fields, start async state machines, and open
 * or merge PDF files with Syncfusion. Branching steps turn a condition into an offset added to a
 * base state.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Maui.Controls;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Parsing;

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        /// <summary>
        /// Removes handler from the tpa invocation list without a lock. The list is read once and
        /// the removal is computed on that snapshot. CompareExchange stores the result only if tpa
        /// still holds the snapshot, so a change made meanwhile by another thread is never
        /// overwritten.
        /// </summary>
        private static void BeginRemoveLiveSyncReceivingHandler(ref int nextState, ref int exitCode, ref int resumeState, ref LiveSyncReceivingHandler current, ref LiveSyncReceivingHandler comparand, ref LiveSyncReceivingHandler updated, Engine engine, LiveSyncReceivingHandler handler)
        {
            current = engine.tpa;
            comparand = current;
            // Delegate.Remove returns the list unchanged when handler isn't in it, and null when
            // handler was its only entry.
            updated = (LiveSyncReceivingHandler)Delegate.Remove(comparand, handler);
            current = Interlocked.CompareExchange(ref engine.tpa, updated, comparand);
            // A match gives (1 + -1) * -1 * -1 = 0, so state 113. A lost race gives (0 + -1) * -1
            // * -1 = -1, so state 112. In that case current already holds the value the other
            // thread stored, ready for a retry.
            nextState = ((ReferenceEquals(current, comparand) ? 1 : 0) + -1) * -1 * (-1) + 113;
        }

        /// <summary>
        /// Retries a removal from tpd. Unlike a Begin step, it doesn't reread the field. Instead it
        /// takes current, which the previous CompareExchange left as the field's latest value, as
        /// the new snapshot, so current must be set before this step runs. Success leads to 131 and
        /// another lost race to 130.
        /// </summary>
        private static void RetryRemoveLiveSyncSendCompletedHandler(ref int nextState, ref int exitCode, ref int resumeState, ref LiveSyncSendCompletedHandler current, ref LiveSyncSendCompletedHandler comparand, ref LiveSyncSendCompletedHandler updated, Engine engine, LiveSyncSendCompletedHandler handler)
        {
            comparand = current;
            updated = (LiveSyncSendCompletedHandler)Delegate.Remove(comparand, handler);
            current = Interlocked.CompareExchange(ref engine.tpd, updated, comparand);
            nextState = ((ReferenceEquals(current, comparand) ? 1 : 0) + -1) * -1 * (-1) + 131;
        }

        /// <summary>
        /// Raises the tph event with the engine as sender and EventArgs.Empty. Copying the field
        /// into a local first means a concurrent unsubscribe that sets tph to null between the
        /// check and the call can't cause a NullReferenceException. With no subscribers the step
        /// just ends with exitCode 0. An exception from a handler leaves this step and skips the
        /// handlers after it in the list.
        /// </summary>
        private static void RaisePaymentProcessorSendCompleted(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            PaymentProcessorSendCompletedHandler? handler = engine.tph;
            if (handler == null)
            {
                exitCode = 0;
                return;
            }
            else
            {
                handler(engine, EventArgs.Empty);
                exitCode = 0;
                return;
            }
        }

        /// <summary>
        /// Runs after a compare-exchange has succeeded, so the handler field is already updated. It
        /// only reports exitCode 0 and leaves every ref argument as it is.
        /// </summary>
        private static void CompleteDeltaSyncServerClientCountUpdate(ref int nextState, ref int exitCode, ref int resumeState, ref DeltaSyncServerClientCountChanged current, ref DeltaSyncServerClientCountChanged comparand, ref DeltaSyncServerClientCountChanged updated, Engine engine, DeltaSyncServerClientCountChanged handler)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Retries adding handler to tpf, using current from the previous CompareExchange as the
        /// snapshot. Delegate.Combine appends, so a handler added twice is invoked twice. Success
        /// leads to 140 and a lost race to 139.
        /// </summary>
        private static void RetryAddPaymentProcessorReceiveCompletedHandler(ref int nextState, ref int exitCode, ref int resumeState, ref PaymentProcessorReceiveCompletedHandler current, ref PaymentProcessorReceiveCompletedHandler comparand, ref PaymentProcessorReceiveCompletedHandler updated, Engine engine, PaymentProcessorReceiveCompletedHandler handler)
        {
            comparand = current;
            updated = (PaymentProcessorReceiveCompletedHandler)Delegate.Combine(comparand, handler);
            current = Interlocked.CompareExchange(ref engine.tpf, updated, comparand);
            nextState = ((ReferenceEquals(current, comparand) ? 1 : 0) + -1) * -1 * (-1) + 140;
        }

        private static int GetTpq(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            int result = engine.tpq;
            exitCode = 0;
            return result;
        }

        /// <summary>
        /// Reports exitCode 0 once the compare-exchange on the handler list has succeeded; nothing
        /// else changes.
        /// </summary>
        private static void CompleteLiveSyncReceiveCompletedUpdate(ref int nextState, ref int exitCode, ref int resumeState, ref LiveSyncReceiveCompletedHandler current, ref LiveSyncReceiveCompletedHandler comparand, ref LiveSyncReceiveCompletedHandler updated, Engine engine, LiveSyncReceiveCompletedHandler handler)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Starts adding handler to tpn. When tpn is null, Delegate.Combine returns handler itself,
        /// so the first subscriber becomes the whole list. Success leads to 188 and a lost race to
        /// 187.
        /// </summary>
        private static void BeginAddWalletChangedHandler(ref int nextState, ref int exitCode, ref int resumeState, ref PP_WalletChanged current, ref PP_WalletChanged comparand, ref PP_WalletChanged updated, Engine engine, PP_WalletChanged handler)
        {
            current = engine.tpn;
            comparand = current;
            updated = (PP_WalletChanged)Delegate.Combine(comparand, handler);
            current = Interlocked.CompareExchange(ref engine.tpn, updated, comparand);
            nextState = ((ReferenceEquals(current, comparand) ? 1 : 0) + -1) * -1 * (-1) + 188;
        }

        /// <summary>
        /// Only tests whether _InternetCheck exists, without creating it. An existing helper gives
        /// 1 * 1 + 306 = 307, and null gives 306.
        /// </summary>
        private static void CheckInternetCheckCreated(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            int state = (engine._InternetCheck != null ? 1 : 0) * 1 + 306;
            nextState = state;
        }

        /// <summary>
        /// Returns _NonVolatileData as it is, which can be null; CheckNonVolatileData is the step
        /// that branches on that.
        /// </summary>
        private static VolatileDataModel GetNonVolatileData(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            VolatileDataModel result = engine._NonVolatileData;
            exitCode = 0;
            return result;
        }

        /// <summary>
        /// Stores settings in tqh without raising any event, unlike the setters below that notify
        /// subscribers.
        /// </summary>
        private static void SetSettings(ref int nextState, ref int exitCode, ref int resumeState, Engine engine, Settings settings)
        {
            engine.tqh = settings;
            exitCode = 0;
        }

        /// <summary>
        /// Stores count before raising the too event, so handlers that read
        /// TotalDiscoveredClientCount see the new value. The event fires on every call, even when
        /// count equals the previous value.
        /// </summary>
        private static void SetTotalDiscoveredClientCount(ref int nextState, ref int exitCode, ref int resumeState, Engine engine, int count)
        {
            engine.TotalDiscoveredClientCount = count;
            TotalDiscoveredClientCountChanged? handler = engine.too;
            if (handler == null)
            {
                exitCode = 0;
                return;
            }
            else
            {
                handler(engine, EventArgs.Empty);
                exitCode = 0;
                return;
            }
        }

        private static int GetTpz(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            int result = engine.tpz;
            exitCode = 0;
            return result;
        }

        private static MessageQueue GetMessageQueue(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            MessageQueue result = engine._messageQueue;
            exitCode = 0;
            return result;
        }

        /// <summary>
        /// Starts the bsv machine. It creates the builder, puts the engine in tzq and sets tzo to
        /// -1 as the starting state. Start then runs the machine's MoveNext on the calling thread
        /// until its first await that doesn't finish at once. The builder's Task is returned, so it
        /// may already be completed or faulted, and exceptions from the body land on that Task
        /// rather than being thrown here.
        /// </summary>
        private static Task StartTaskBsv(ref int nextState, ref int exitCode, ref int resumeState, ref bsv stateMachine, Engine engine)
        {
            stateMachine.tzp = AsyncTaskMethodBuilder.Create();
            stateMachine.tzq = engine;
            stateMachine.tzo = -1;
            stateMachine.tzp.Start(ref stateMachine);
            Task task = stateMachine.tzp.Task;
            exitCode = 0;
            return task;
        }

        /// <summary>
        /// Starts adding handler to tpi. Success leads to 158 and a lost race to 157.
        /// </summary>
        private static void BeginAddDatabaseReceivingDataHandler(ref int nextState, ref int exitCode, ref int resumeState, ref DatabaseReceivingDataHandler current, ref DatabaseReceivingDataHandler comparand, ref DatabaseReceivingDataHandler updated, Engine engine, DatabaseReceivingDataHandler handler)
        {
            current = engine.tpi;
            comparand = current;
            updated = (DatabaseReceivingDataHandler)Delegate.Combine(comparand, handler);
            current = Interlocked.CompareExchange(ref engine.tpi, updated, comparand);
            nextState = ((ReferenceEquals(current, comparand) ? 1 : 0) + -1) * -1 * (-1) + 158;
        }

        /// <summary>
        /// Stores _isAttendanceKiosk, then raises tom from a local copy. Its handlers run
        /// synchronously on the calling thread before this step returns.
        /// </summary>
        private static void SetIsAttendanceKiosk(ref int nextState, ref int exitCode, ref int resumeState, Engine engine, bool value)
        {
            engine._isAttendanceKiosk = value;
            RolesChanged? handler = engine.tom;
            if (handler == null)
            {
                exitCode = 0;
                return;
            }
            else
            {
                handler(engine, EventArgs.Empty);
                exitCode = 0;
                return;
            }
        }

        private static void SetTpv(ref int nextState, ref int exitCode, ref int resumeState, Engine engine, int value)
        {
            engine.tpv = value;
            exitCode = 0;
        }

        /// <summary>
        /// Reports exitCode 0 once the tom compare-exchange has succeeded.
        /// </summary>
        private static void CompleteRolesChangedUpdate(ref int nextState, ref int exitCode, ref int resumeState, ref RolesChanged current, ref RolesChanged comparand, ref RolesChanged updated, Engine engine, RolesChanged handler)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Raises tow the same way tph is raised above: a local copy, a null check, then a call
        /// with the engine as sender.
        /// </summary>
        private static void RaiseDeltaSyncReceiving(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            DeltaSyncReceivingHandler? handler = engine.tow;
            if (handler == null)
            {
                exitCode = 0;
                return;
            }
            else
            {
                handler(engine, EventArgs.Empty);
                exitCode = 0;
                return;
            }
        }

        /// <summary>
        /// Unlike the Complete steps, ends with exitCode 3 and leaves nextState and the handler
        /// field untouched. The caller therefore sees an outcome distinct from the normal 0.
        /// </summary>
        private static void AbortOnStartBusyIndicatorUpdate(ref int nextState, ref int exitCode, ref int resumeState, ref OnStartBusyIndicatorHandler current, ref OnStartBusyIndicatorHandler comparand, ref OnStartBusyIndicatorHandler updated, Engine engine, OnStartBusyIndicatorHandler handler)
        {
            exitCode = 3;
        }

        private static void SetTps(ref int nextState, ref int exitCode, ref int resumeState, Engine engine, int value)
        {
            engine.tps = value;
            exitCode = 0;
        }

        private static int GetTpr(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            int result = engine.tpr;
            exitCode = 0;
            return result;
        }

        /// <summary>
        /// Reports false while _InternetCheck hasn't been created yet, instead of throwing.
        /// Otherwise the answer comes from the helper's InternetAvailable call.
        /// </summary>
        private static bool IsInternetAvailable(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            CheckForInternetHelper? internetCheck = engine._InternetCheck;
            if (internetCheck == null)
            {
                bool result = false;
                exitCode = 0;
                return result;
            }
            else
            {
                bool result = internetCheck.InternetAvailable();
                exitCode = 0;
                return result;
            }
        }

        /// <summary>
        /// Reads tph into a local and invokes it only when it is non-null, exactly as
        /// RaisePaymentProcessorSendCompleted does.
        /// </summary>
        private static void NotifyPaymentProcessorSendCompleted(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            PaymentProcessorSendCompletedHandler? handler = engine.tph;
            if (handler == null)
            {
                exitCode = 0;
                return;
            }
            else
            {
                handler(engine, EventArgs.Empty);
                exitCode = 0;
                return;
            }
        }

        /// <summary>
        /// Only stores the password. Nothing checks it here, unlike SetCommunicationsPassword,
        /// which tests its value with a round trip.
        /// </summary>
        private static void SetDatabasePassword(ref int nextState, ref int exitCode, ref int resumeState, Engine engine, string password)
        {
            engine._DatabasePassword = password;
            exitCode = 0;
        }

        /// <summary>
        /// Starts the bqy machine through AsyncVoidMethodBuilder, so no Task comes back and the
        /// caller can't await it or see it finish. An exception escaping the machine goes to the
        /// current SynchronizationContext, or to the thread pool, instead of to this step. tqr gets
        /// -1 as the starting state before Start runs it.
        /// </summary>
        private static void StartVoidBqy(ref int nextState, ref int exitCode, ref int resumeState, ref bqy stateMachine, Engine engine)
        {
            stateMachine.tqs = AsyncVoidMethodBuilder.Create();
            stateMachine.tqt = engine;
            stateMachine.tqr = -1;
            stateMachine.tqs.Start<bqy>(ref stateMachine);
            exitCode = 0;
        }

        /// <summary>
        /// Retries a removal from top, using current from the last CompareExchange. Success leads
        /// to 47 and a lost race to 46.
        /// </summary>
        private static void RetryRemoveLiveSyncClientCountChanged(ref int nextState, ref int exitCode, ref int resumeState, ref LiveSyncClientCountChanged current, ref LiveSyncClientCountChanged comparand, ref LiveSyncClientCountChanged updated, Engine engine, LiveSyncClientCountChanged handler)
        {
            comparand = current;
            updated = (LiveSyncClientCountChanged)Delegate.Remove(comparand, handler);
            current = Interlocked.CompareExchange(ref engine.top, updated, comparand);
            nextState = ((ReferenceEquals(current, comparand) ? 1 : 0) + -1) * -1 * (-1) + 47;
        }

        /// <summary>
        /// Starts bsj in the same order as bsv: builder in txd, engine in txe, -1 in txc, then
        /// Start, then the Task is returned.
        /// </summary>
        private static Task StartTaskBsj(ref int nextState, ref int exitCode, ref int resumeState, ref bsj stateMachine, Engine engine)
        {
            stateMachine.txd = AsyncTaskMethodBuilder.Create();
            stateMachine.txe = engine;
            stateMachine.txc = -1;
            stateMachine.txd.Start(ref stateMachine);
            Task task = stateMachine.txd.Task;
            exitCode = 0;
            return task;
        }

        private static void CompletePaymentProcessorSendCompletedUpdate(ref int nextState, ref int exitCode, ref int resumeState, ref PaymentProcessorSendCompletedHandler current, ref PaymentProcessorSendCompletedHandler comparand, ref PaymentProcessorSendCompletedHandler updated, Engine engine, PaymentProcessorSendCompletedHandler handler)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Retries a removal from tpk. Success leads to 173 and a lost race to 172.
        /// </summary>
        private static void RetryRemoveDatabaseSendingDataHandler(ref int nextState, ref int exitCode, ref int resumeState, ref DatabaseSendingDataHandler current, ref DatabaseSendingDataHandler comparand, ref DatabaseSendingDataHandler updated, Engine engine, DatabaseSendingDataHandler handler)
        {
            comparand = current;
            updated = (DatabaseSendingDataHandler)Delegate.Remove(comparand, handler);
            current = Interlocked.CompareExchange(ref engine.tpk, updated, comparand);
            nextState = ((ReferenceEquals(current, comparand) ? 1 : 0) + -1) * -1 * (-1) + 173;
        }

        /// <summary>
        /// Opens filePath read-only, loads it as a PdfLoadedDocument and gets a non-generic
        /// enumerator over its pages for state 435 onward to walk. The stream, document and
        /// enumerator go out through ref parameters and remain open after this step. FileStream
        /// throws if the file doesn't exist. The returned string is null; only the ref parameters
        /// and nextState carry results.
        /// </summary>
        private static string OpenPdfPages(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref FileStream inputStream, ref PdfLoadedDocument document, ref IEnumerator pageEnumerator, ref PdfLoadedPage page, ref IDisposable disposable, ref DateTime timestamp, ref FileStream outputStream, string filePath, string text)
        {
            inputStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            document = new PdfLoadedDocument(inputStream);
            pageEnumerator = document.Pages.GetEnumerator();
            nextState = 435;
            return default(string);
        }

        private static void CompleteDeltaSyncSendingUpdate(ref int nextState, ref int exitCode, ref int resumeState, ref DeltaSyncSendingHandler current, ref DeltaSyncSendingHandler comparand, ref DeltaSyncSendingHandler updated, Engine engine, DeltaSyncSendingHandler handler)
        {
            exitCode = 0;
        }

        private static void CompletePaymentProcessorServerClientCountUpdate(ref int nextState, ref int exitCode, ref int resumeState, ref PaymentProcessorServerClientCountChanged current, ref PaymentProcessorServerClientCountChanged comparand, ref PaymentProcessorServerClientCountChanged updated, Engine engine, PaymentProcessorServerClientCountChanged handler)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Starts bsp the same way: builder in tyj, engine in tyk, -1 in tyi, then Start, and the
        /// builder's Task is returned.
        /// </summary>
        private static Task StartTaskBsp(ref int nextState, ref int exitCode, ref int resumeState, ref bsp stateMachine, Engine engine)
        {
            stateMachine.tyj = AsyncTaskMethodBuilder.Create();
            stateMachine.tyk = engine;
            stateMachine.tyi = -1;
            stateMachine.tyj.Start(ref stateMachine);
            Task task = stateMachine.tyj.Task;
            exitCode = 0;
            return task;
        }

        private static void CompleteDeltaSyncStatusUpdate(ref int nextState, ref int exitCode, ref int resumeState, ref DeltaSyncStatusUpdateHandler current, ref DeltaSyncStatusUpdateHandler comparand, ref DeltaSyncStatusUpdateHandler updated, Engine engine, DeltaSyncStatusUpdateHandler handler)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Starts removing handler from tpo. Success leads to 197 and a lost race to 196.
        /// </summary>
        private static void BeginRemoveWalletTransactionHistoryChanged(ref int nextState, ref int exitCode, ref int resumeState, ref WalletTransactionHistoryChanged current, ref WalletTransactionHistoryChanged comparand, ref WalletTransactionHistoryChanged updated, Engine engine, WalletTransactionHistoryChanged handler)
        {
            current = engine.tpo;
            comparand = current;
            updated = (WalletTransactionHistoryChanged)Delegate.Remove(comparand, handler);
            current = Interlocked.CompareExchange(ref engine.tpo, updated, comparand);
            nextState = ((ReferenceEquals(current, comparand) ? 1 : 0) + -1) * -1 * (-1) + 197;
        }

        /// <summary>
        /// Puts the engine and member into a new brj and runs its tss delegate on the thread pool.
        /// It then blocks on Wait, so the calling thread stays blocked until that work ends. An
        /// exception from tss comes back wrapped in an AggregateException thrown by Wait.
        /// </summary>
        private static void RunMemberDataTask(ref int nextState, ref int exitCode, ref int resumeState, Engine engine, MemberData member)
        {
            brj innerType = new brj();
            innerType.tsr = engine;
            innerType.value = member;
            Task.Run(innerType.tss).Wait();
            exitCode = 0;
        }

        private static int GetTpsValue(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            int result = engine.tps;
            exitCode = 0;
            return result;
        }

        /// <summary>
        /// Stores the password first, then round-trips the fixed string "SomeTestData" through
        /// BrivevioCrypto.EncryptDecryptDataTest with it. A passing test leads to 252 and a failing
        /// one to 251. Either way the password stays in _CommunicationsPassword.
        /// </summary>
        private static void SetCommunicationsPassword(ref int nextState, ref int exitCode, ref int resumeState, string password, Engine engine)
        {
            engine._CommunicationsPassword = password;
            int state = (BrivevioCrypto.EncryptDecryptDataTest("SomeTestData", password) ? 1 : 0) * 1 + 251;
            nextState = state;
        }

        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders and does nothing when the
        /// folder already exists, so repeated calls are harmless. The same path string is returned.
        /// It throws for an invalid path or missing permission.
        /// </summary>
        private static string EnsureDirectory(ref int nextState, ref int exitCode, ref int resumeState, ref string path)
        {
            Directory.CreateDirectory(path);
            string result = path;
            exitCode = 0;
            return result;
        }

        /// <summary>
        /// Retries adding handler to ton. Success leads to 32 and a lost race to 31.
        /// </summary>
        private static void RetryAddLoggedOnUserChanged(ref int nextState, ref int exitCode, ref int resumeState, ref LoggedOnUserChanged current, ref LoggedOnUserChanged comparand, ref LoggedOnUserChanged updated, Engine engine, LoggedOnUserChanged handler)
        {
            comparand = current;
            updated = (LoggedOnUserChanged)Delegate.Combine(comparand, handler);
            current = Interlocked.CompareExchange(ref engine.ton, updated, comparand);
            nextState = ((ReferenceEquals(current, comparand) ? 1 : 0) + -1) * -1 * (-1) + 32;
        }

        /// <summary>
        /// Retries a removal from tpb. Success leads to 119 and a lost race to 118.
        /// </summary>
        private static void RetryRemoveLiveSyncReceiveCompletedHandler(ref int nextState, ref int exitCode, ref int resumeState, ref LiveSyncReceiveCompletedHandler current, ref LiveSyncReceiveCompletedHandler comparand, ref LiveSyncReceiveCompletedHandler updated, Engine engine, LiveSyncReceiveCompletedHandler handler)
        {
            comparand = current;
            updated = (LiveSyncReceiveCompletedHandler)Delegate.Remove(comparand, handler);
            current = Interlocked.CompareExchange(ref engine.tpb, updated, comparand);
            nextState = ((ReferenceEquals(current, comparand) ? 1 : 0) + -1) * -1 * (-1) + 119;
        }

        /// <summary>
        /// Starts removing handler from tpe. Success leads to 137 and a lost race to 136.
        /// </summary>
        private static void BeginRemovePaymentProcessorReceivingDataHandler(ref int nextState, ref int exitCode, ref int resumeState, ref PaymentProcessorReceivingDataHandler current, ref PaymentProcessorReceivingDataHandler comparand, ref PaymentProcessorReceivingDataHandler updated, Engine engine, PaymentProcessorReceivingDataHandler handler)
        {
            current = engine.tpe;
            comparand = current;
            updated = (PaymentProcessorReceivingDataHandler)Delegate.Remove(comparand, handler);
            current = Interlocked.CompareExchange(ref engine.tpe, updated, comparand);
            nextState = ((ReferenceEquals(current, comparand) ? 1 : 0) + -1) * -1 * (-1) + 137;
        }

        private static void CompleteAssemblyResolveRemoval(ref int nextState, ref int exitCode, ref int resumeState)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Starts adding handler to toj. Success leads to 8 and a lost race to 7.
        /// </summary>
        private static void BeginAddOnStopBusyIndicatorHandler(ref int nextState, ref int exitCode, ref int resumeState, ref OnStopBusyIndicatorHandler current, ref OnStopBusyIndicatorHandler comparand, ref OnStopBusyIndicatorHandler updated, Engine engine, OnStopBusyIndicatorHandler handler)
        {
            current = engine.toj;
            comparand = current;
            updated = (OnStopBusyIndicatorHandler)Delegate.Combine(comparand, handler);
            current = Interlocked.CompareExchange(ref engine.toj, updated, comparand);
            nextState = ((ReferenceEquals(current, comparand) ? 1 : 0) + -1) * -1 * (-1) + 8;
        }

        private static bool GetTqd(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            bool result = engine.tqd;
            exitCode = 0;
            return result;
        }

        /// <summary>
        /// ImageSource.FromFile builds a new source on each call. The plain file name is resolved
        /// by MAUI, not treated as a full path.
        /// </summary>
        private static ImageSource GetMainPageBackground(ref int nextState, ref int exitCode, ref int resumeState)
        {
            ImageSource result = ImageSource.FromFile("mainpage_background.jpg");
            exitCode = 0;
            return result;
        }

        private static bool GetTqf(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            bool result = engine.tqf;
            exitCode = 0;
            return result;
        }

        /// <summary>
        /// Retries a removal from tot. Success leads to 71 and a lost race to 70.
        /// </summary>
        private static void RetryRemoveDeltaSyncServerClientCountChanged(ref int nextState, ref int exitCode, ref int resumeState, ref DeltaSyncServerClientCountChanged current, ref DeltaSyncServerClientCountChanged comparand, ref DeltaSyncServerClientCountChanged updated, Engine engine, DeltaSyncServerClientCountChanged handler)
        {
            comparand = current;
            updated = (DeltaSyncServerClientCountChanged)Delegate.Remove(comparand, handler);
            current = Interlocked.CompareExchange(ref engine.tot, updated, comparand);
            nextState = ((ReferenceEquals(current, comparand) ? 1 : 0) + -1) * -1 * (-1) + 71;
        }

        private static ImageSource GetSearchIcon(ref int nextState, ref int exitCode, ref int resumeState)
        {
            ImageSource result = ImageSource.FromFile("search.png");
            exitCode = 0;
            return result;
        }

        /// <summary>
        /// Starts bsc, a machine whose Task yields a string array. No engine is passed: only the
        /// builder in tvw and the -1 start state in tvv are set before Start.
        /// </summary>
        private static Task<string[]> StartTaskBsc(ref int nextState, ref int exitCode, ref int resumeState, ref bsc stateMachine)
        {
            stateMachine.tvw = AsyncTaskMethodBuilder<string[]>.Create();
            stateMachine.tvv = -1;
            stateMachine.tvw.Start<bsc>(ref stateMachine);
            Task<string[]> task = stateMachine.tvw.Task;
            exitCode = 0;
            return task;
        }

        /// <summary>
        /// Drops the last dot-separated part of _CurrentVersion, so A.B.C.D becomes A.B.C, and each
        /// call drops one more part. With no '.', LastIndexOf returns -1 and Substring throws
        /// ArgumentOutOfRangeException. The step then records startupTime and subscribes to
        /// _60SecondCycle.OnDelayCompleted; every call adds one more subscription.
        /// </summary>
        private static void InitializeStartup(ref int nextState, ref int exitCode, ref int resumeState, Engine engine, DateTime startupTime)
        {
            engine._CurrentVersion = engine._CurrentVersion.Substring(0, engine._CurrentVersion.LastIndexOf('.'));
            engine._StartupTime = startupTime;
            engine._60SecondCycle.OnDelayCompleted += engine._60SecondCycle_OnDelayCompleted;
            exitCode = 0;
        }

        /// <summary>
        /// Retries a removal from tph. Success leads to 155 and a lost race to 154.
        /// </summary>
        private static void RetryRemovePaymentProcessorSendCompletedHandler(ref int nextState, ref int exitCode, ref int resumeState, ref PaymentProcessorSendCompletedHandler current, ref PaymentProcessorSendCompletedHandler comparand, ref PaymentProcessorSendCompletedHandler updated, Engine engine, PaymentProcessorSendCompletedHandler handler)
        {
            comparand = current;
            updated = (PaymentProcessorSendCompletedHandler)Delegate.Remove(comparand, handler);
            current = Interlocked.CompareExchange(ref engine.tph, updated, comparand);
            nextState = ((ReferenceEquals(current, comparand) ? 1 : 0) + -1) * -1 * (-1) + 155;
        }

        /// <summary>
        /// Stores count in DeltaSyncConnectedClientCount before raising toq, so handlers read the
        /// new count.
        /// </summary>
        private static void SetDeltaSyncConnectedClientCount(ref int nextState, ref int exitCode, ref int resumeState, Engine engine, int count)
        {
            engine.DeltaSyncConnectedClientCount = count;
            DeltaSyncClientCountChanged? handler = engine.toq;
            if (handler == null)
            {
                exitCode = 0;
                return;
            }
            else
            {
                handler(engine, EventArgs.Empty);
                exitCode = 0;
                return;
            }
        }

        private static void CompleteWalletChangedUpdate(ref int nextState, ref int exitCode, ref int resumeState, ref PP_WalletChanged current, ref PP_WalletChanged comparand, ref PP_WalletChanged updated, Engine engine, PP_WalletChanged handler)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Starts bsd like bsc: builder in twa, -1 in tvz, and no engine reference.
        /// </summary>
        private static Task<string[]> StartTaskBsd(ref int nextState, ref int exitCode, ref int resumeState, ref bsd stateMachine)
        {
            stateMachine.twa = AsyncTaskMethodBuilder<string[]>.Create();
            stateMachine.tvz = -1;
            stateMachine.twa.Start<bsd>(ref stateMachine);
            Task<string[]> task = stateMachine.twa.Task;
            exitCode = 0;
            return task;
        }

        private static void CompleteDeltaSyncReceiveCompletedUpdate(ref int nextState, ref int exitCode, ref int resumeState, ref DeltaSyncReceiveCompletedHandler current, ref DeltaSyncReceiveCompletedHandler comparand, ref DeltaSyncReceiveCompletedHandler updated, Engine engine, DeltaSyncReceiveCompletedHandler handler)
        {
            exitCode = 0;
        }

        /// <summary>
        /// Branches on _NonVolatileData: present leads to 230 and null to 229. The returned value
        /// is always null, and the data itself comes from GetNonVolatileData.
        /// </summary>
        private static VolatileDataModel CheckNonVolatileData(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            int state = (engine._NonVolatileData != null ? 1 : 0) * 1 + 229;
            nextState = state;
            return default(VolatileDataModel);
        }

        private static bool GetIsIdealEnabled(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            bool result = engine._IsIdealEnabled;
            exitCode = 0;
            return result;
        }

        /// <summary>
        /// Starts bqz: builder in tqw, engine in tqx, -1 in tqv, then Start, and the Task is
        /// returned.
        /// </summary>
        private static Task StartTaskBqz(ref int nextState, ref int exitCode, ref int resumeState, ref bqz stateMachine, Engine engine)
        {
            stateMachine.tqw = AsyncTaskMethodBuilder.Create();
            stateMachine.tqx = engine;
            stateMachine.tqv = -1;
            stateMachine.tqw.Start(ref stateMachine);
            Task task = stateMachine.tqw.Task;
            exitCode = 0;
            return task;
        }

        /// <summary>
        /// Merges the two already-open streams into document, the first file's pages before the
        /// second's. It then builds the output path in GetPdfPath as name, "_", the date as
        /// yyyyMMdd, and ".pdf"; for example, name Invoice gives Invoice_ followed by eight digits
        /// for year, month and day. FileMode.Create replaces an existing file of that name, so two
        /// merges with the same name and date keep only the last. Writing continues at state 412.
        /// </summary>
        private static string MergePdfDocuments(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref string outputPath, ref PdfDocument document, ref FileStream firstStream, ref FileStream secondStream, ref Stream[] streams, ref object[] sources, ref FileStream outputStream, ref Exception error, ref string message, string firstFile, string secondFile, string name, ref DateTime date, Engine engine)
        {
            // The Stream array is passed on as object[] through array covariance, the form Merge
            // takes.
            streams = new Stream[2] { firstStream, secondStream };
            sources = streams;
            PdfDocumentBase.Merge(document, sources);
            outputPath = Path.Combine(GetPdfPath, name + "_" + date.ToString("yyyyMMdd") + ".pdf");
            outputStream = File.Open(outputPath, FileMode.Create);
            nextState = 412;
            return default(string);
        }

        private static int GetTpw(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            int result = engine.tpw;
            exitCode = 0;
            return result;
        }

        /// <summary>
        /// Failure path of the merge: sets resumeState to 428 and exitCode to 4 instead of choosing
        /// nextState, handing control out with a state to resume from. The exception and every
        /// other argument go unused.
        /// </summary>
        private static string HandleMergePdfDocumentsFailure(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref string outputPath, ref PdfDocument document, ref FileStream firstStream, ref FileStream secondStream, ref Stream[] streams, ref object[] sources, ref FileStream outputStream, ref Exception error, ref string message, string firstFile, string secondFile, string name, ref DateTime date, Engine engine)
        {
            resumeState = 428;
            exitCode = 4;
            return default(string);
        }

        private static ImageSource GetSettingsIcon(ref int nextState, ref int exitCode, ref int resumeState)
        {
            ImageSource result = ImageSource.FromFile("settings_transparent.png");
            exitCode = 0;
            return result;
        }

        /// <summary>
        /// Retries a removal from toz. Success leads to 107 and a lost race to 106.
        /// </summary>
        private static void RetryRemoveDeltaSyncSendCompletedHandler(ref int nextState, ref int exitCode, ref int resumeState, ref DeltaSyncSendCompletedHandler current, ref DeltaSyncSendCompletedHandler comparand, ref DeltaSyncSendCompletedHandler updated, Engine engine, DeltaSyncSendCompletedHandler handler)
        {
            comparand = current;
            updated = (DeltaSyncSendCompletedHandler)Delegate.Remove(comparand, handler);
            current = Interlocked.CompareExchange(ref engine.toz, updated, comparand);
            nextState = ((ReferenceEquals(current, comparand) ? 1 : 0) + -1) * -1 * (-1) + 107;
        }

        /// <summary>
        /// Frees one slot of _SemaphoreSlim_DbLock and must follow a matching wait. Releasing past
        /// a SemaphoreSlim's maximum count throws SemaphoreFullException.
        /// </summary>
        private static void ReleaseDbLock(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            engine._SemaphoreSlim_DbLock.Release();
            exitCode = 0;
        }

        /// <summary>
        /// Starts brp: builder in tti, engine in ttj, -1 in tth, then Start, and the Task is
        /// returned.
        /// </summary>
        private static Task StartTaskBrp(ref int nextState, ref int exitCode, ref int resumeState, ref brp stateMachine, Engine engine)
        {
            stateMachine.tti = AsyncTaskMethodBuilder.Create();
            stateMachine.ttj = engine;
            stateMachine.tth = -1;
            stateMachine.tti.Start(ref stateMachine);
            Task task = stateMachine.tti.Task;
            exitCode = 0;
            return task;
        }

        /// <summary>
        /// Loads the same search.png file name as GetSearchIcon, as a new ImageSource on each call.
        /// </summary>
        private static ImageSource GetSearchImage(ref int nextState, ref int exitCode, ref int resumeState)
        {
            ImageSource result = ImageSource.FromFile("search.png");
            exitCode = 0;
            return result;
        }

        /// <summary>
        /// Creates a new CheckForInternetHelper, replacing any existing one. It then branches on
        /// _messageQueue: present leads to 309 and null to 308.
        /// </summary>
        private static void CreateInternetCheck(ref int nextState, ref int exitCode, ref int resumeState, Engine engine)
        {
            engine._InternetCheck = new CheckForInternetHelper();
            int state = (engine._messageQueue != null ? 1 : 0) * 1 + 308;
            nextState = state;
        }
    }
}
