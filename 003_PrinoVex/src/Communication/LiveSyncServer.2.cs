/*
 * Holds single-step routines of LiveSyncServer that share a calling convention: each takes
 * nextState, exitState and reserved by ref, and either picks the following step by writing
 * nextState or finishes by writing exitState. Most steps add or remove a subscriber on one of the
 * server's multicast delegate fields without a lock. They read the field, build a new list with
 * Delegate.Combine or Delegate.Remove, and publish it with Interlocked.CompareExchange, repeating
 * through a Retry variant until the swap wins. Other steps prepare the run closure, log, start an
 * async result handler, and shut down the response socket.
 */
using Microsoft.Extensions.Logging;
using NetMQ;
using NetMQ.Sockets;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        /// <summary>
        /// Ends the save-setting subscription change by writing exitState 0, after the
        /// compare-exchange on the field was seen to succeed.
        /// </summary>
        private static void ExitSaveSettingHandlerChange(ref int nextState, ref int exitState, ref int reserved, ref SaveSettingHandler observed, ref SaveSettingHandler expected, ref SaveSettingHandler updated, LiveSyncServer server, SaveSettingHandler handler)
        {
            exitState = 0;
        }

        /// <summary>
        /// Later attempt to unsubscribe from wai after a lost race. It reuses observed, which holds
        /// the value the failed CompareExchange returned, so the field is not read a second time.
        /// </summary>
        private static void RetryRemoveWeaponDataHandler(ref int nextState, ref int exitState, ref int reserved, ref UpdateGunCageDisplayWeaponDataHandler observed, ref UpdateGunCageDisplayWeaponDataHandler expected, ref UpdateGunCageDisplayWeaponDataHandler updated, LiveSyncServer server, UpdateGunCageDisplayWeaponDataHandler handler)
        {
            // The value returned by the last exchange becomes the new baseline, so the removal is
            // applied to the list that is current now and not to a stale one.
            expected = observed;
            // Delegate.Remove drops the last occurrence of handler from the invocation list. If
            // handler is absent the list comes back unchanged, and if nothing is left the result
            // is null.
            updated = (UpdateGunCageDisplayWeaponDataHandler)Delegate.Remove(expected, handler);
            // The field is written only if it still refers to expected; in either case the
            // previous field value comes back into observed.
            observed = Interlocked.CompareExchange(ref server.wai, updated, expected);
            // Reference equality shows whether this thread's swap was the one applied. On a
            // mismatch the step code leads back to this retry so the removal is recomputed.
            nextState = ReferenceEquals(observed, expected) ? 29 : 28;
        }

        /// <summary>
        /// Finishing step with no shared locals; it only writes exitState 0.
        /// </summary>
        private static void ExitPlainStep(ref int nextState, ref int exitState, ref int reserved, LiveSyncServer server)
        {
            exitState = 0;
        }

        /// <summary>
        /// Retry path for removing a subscriber from wan, built like the other retries. Example:
        /// wan holds A+B and this thread removes B, but another thread stores A+B+C first. The
        /// exchange returns A+B+C, the check fails, and this step computes Remove(A+B+C, B) = A+C.
        /// </summary>
        private static void RetryRemoveSytarexResultsHandler(ref int nextState, ref int exitState, ref int reserved, ref UpdateSytarexResultsHandler observed, ref UpdateSytarexResultsHandler expected, ref UpdateSytarexResultsHandler updated, LiveSyncServer server, UpdateSytarexResultsHandler handler)
        {
            expected = observed;
            updated = (UpdateSytarexResultsHandler)Delegate.Remove(expected, handler);
            observed = Interlocked.CompareExchange(ref server.wan, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 59 : 58;
        }

        /// <summary>
        /// Builds the byv instance that carries the server and the cancellation token for later
        /// steps, then branches on whether the engine runs stand-alone.
        /// </summary>
        private static void CreateRunClosure(ref int nextState, ref int exitState, ref int reserved, ref byv closure, LiveSyncServer server, CancellationToken token)
        {
            // A fresh closure is made on each call, so concurrent runs never share the wat or
            // token values.
            closure = new byv();
            closure.wat = server;
            closure.token = token;
            // App.Engine.IsStandAlone is read once here. A change to that setting after this point
            // does not move the run onto the other branch.
            nextState = App.Engine.IsStandAlone ? 92 : 93;
        }

        /// <summary>
        /// Second finishing step with no shared locals, also ending with exitState 0.
        /// </summary>
        private static void ExitPlainStepAlternate(ref int nextState, ref int exitState, ref int reserved, LiveSyncServer server)
        {
            exitState = 0;
        }

        /// <summary>
        /// First attempt to subscribe to wal. It snapshots the field and then tries to publish the
        /// combined list.
        /// </summary>
        private static void AddAlertMessageHandler(ref int nextState, ref int exitState, ref int reserved, ref UpdateGunCageDisplayAlertMesssageHandler observed, ref UpdateGunCageDisplayAlertMesssageHandler expected, ref UpdateGunCageDisplayAlertMesssageHandler updated, LiveSyncServer server, UpdateGunCageDisplayAlertMesssageHandler handler)
        {
            // The field is read once into observed, and expected copies that snapshot. The
            // exchange can only succeed if nobody replaced the list since this read.
            observed = server.wal;
            expected = observed;
            updated = (UpdateGunCageDisplayAlertMesssageHandler)Delegate.Combine(expected, handler);
            // A lost race leaves observed holding the newer list, which the retry step uses as its
            // baseline.
            observed = Interlocked.CompareExchange(ref server.wal, updated, expected);
            // Success moves to the finishing code and failure to the retry code. The two numbers
            // stay paired with the retry step that uses them.
            nextState = ReferenceEquals(observed, expected) ? 44 : 43;
        }

        /// <summary>
        /// Adds a subscriber to wag with the same read, combine and compare-exchange pattern.
        /// Combining onto a null field returns handler alone.
        /// </summary>
        private static void AddAttendanceHandler(ref int nextState, ref int exitState, ref int reserved, ref AttendanceDataChangedHandler observed, ref AttendanceDataChangedHandler expected, ref AttendanceDataChangedHandler updated, LiveSyncServer server, AttendanceDataChangedHandler handler)
        {
            observed = server.wag;
            expected = observed;
            updated = (AttendanceDataChangedHandler)Delegate.Combine(expected, handler);
            observed = Interlocked.CompareExchange(ref server.wag, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 14 : 13;
        }

        /// <summary>
        /// Retry for adding to war. It targets the same success and failure codes as
        /// AddUserTagHandler, so a chain of failed attempts keeps returning here until a swap wins.
        /// </summary>
        private static void RetryAddUserTagHandler(ref int nextState, ref int exitState, ref int reserved, ref UpdateUserTagHandler observed, ref UpdateUserTagHandler expected, ref UpdateUserTagHandler updated, LiveSyncServer server, UpdateUserTagHandler handler)
        {
            expected = observed;
            updated = (UpdateUserTagHandler)Delegate.Combine(expected, handler);
            observed = Interlocked.CompareExchange(ref server.war, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 80 : 79;
        }

        /// <summary>
        /// Retry for adding to waf after a lost compare-exchange, starting from the value that the
        /// exchange returned.
        /// </summary>
        private static void RetryAddMemberDataHandler(ref int nextState, ref int exitState, ref int reserved, ref MemberDataChangedHandler observed, ref MemberDataChangedHandler expected, ref MemberDataChangedHandler updated, LiveSyncServer server, MemberDataChangedHandler handler)
        {
            expected = observed;
            updated = (MemberDataChangedHandler)Delegate.Combine(expected, handler);
            observed = Interlocked.CompareExchange(ref server.waf, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 8 : 7;
        }

        /// <summary>
        /// First attempt to add to war. Adding the same handler twice puts it in the list twice,
        /// because Delegate.Combine does not remove duplicates.
        /// </summary>
        private static void AddUserTagHandler(ref int nextState, ref int exitState, ref int reserved, ref UpdateUserTagHandler observed, ref UpdateUserTagHandler expected, ref UpdateUserTagHandler updated, LiveSyncServer server, UpdateUserTagHandler handler)
        {
            observed = server.war;
            expected = observed;
            updated = (UpdateUserTagHandler)Delegate.Combine(expected, handler);
            observed = Interlocked.CompareExchange(ref server.war, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 80 : 79;
        }

        /// <summary>
        /// First attempt to add to wap, using the same lock-free pattern as the other subscribe
        /// steps.
        /// </summary>
        private static void AddUserSettingsHandler(ref int nextState, ref int exitState, ref int reserved, ref UpdateUserSettingsHandler observed, ref UpdateUserSettingsHandler expected, ref UpdateUserSettingsHandler updated, LiveSyncServer server, UpdateUserSettingsHandler handler)
        {
            observed = server.wap;
            expected = observed;
            updated = (UpdateUserSettingsHandler)Delegate.Combine(expected, handler);
            observed = Interlocked.CompareExchange(ref server.wap, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 68 : 67;
        }

        /// <summary>
        /// Ends a weapon-data subscription change with exitState 0.
        /// </summary>
        private static void ExitWeaponDataHandlerChange(ref int nextState, ref int exitState, ref int reserved, ref UpdateGunCageDisplayWeaponDataHandler observed, ref UpdateGunCageDisplayWeaponDataHandler expected, ref UpdateGunCageDisplayWeaponDataHandler updated, LiveSyncServer server, UpdateGunCageDisplayWeaponDataHandler handler)
        {
            exitState = 0;
        }

        /// <summary>
        /// First attempt to unsubscribe from wao. Removing a handler that was never added still
        /// ends on the success code, because the unchanged list swaps back successfully.
        /// </summary>
        private static void RemoveSytarexCardsHandler(ref int nextState, ref int exitState, ref int reserved, ref UpdateSytarexCardsHandler observed, ref UpdateSytarexCardsHandler expected, ref UpdateSytarexCardsHandler updated, LiveSyncServer server, UpdateSytarexCardsHandler handler)
        {
            observed = server.wao;
            expected = observed;
            // If wao is null, Remove returns null, and the exchange writes null over null.
            updated = (UpdateSytarexCardsHandler)Delegate.Remove(expected, handler);
            observed = Interlocked.CompareExchange(ref server.wao, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 65 : 64;
        }

        /// <summary>
        /// First attempt to unsubscribe from wan. On failure it hands the newer list to
        /// RetryRemoveSytarexResultsHandler through observed.
        /// </summary>
        private static void RemoveSytarexResultsHandler(ref int nextState, ref int exitState, ref int reserved, ref UpdateSytarexResultsHandler observed, ref UpdateSytarexResultsHandler expected, ref UpdateSytarexResultsHandler updated, LiveSyncServer server, UpdateSytarexResultsHandler handler)
        {
            observed = server.wan;
            expected = observed;
            updated = (UpdateSytarexResultsHandler)Delegate.Remove(expected, handler);
            observed = Interlocked.CompareExchange(ref server.wan, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 59 : 58;
        }

        /// <summary>
        /// Teardown exit that writes exitState 3, which differs from the 0 used by the subscription
        /// steps.
        /// </summary>
        private static void ExitRun(ref int nextState, ref int exitState, ref int reserved, Exception error, ref NetMQRuntime runtime, ref Exception caught, LiveSyncServer server, CancellationToken token)
        {
            exitState = 3;
        }

        /// <summary>
        /// First attempt to remove a subscriber from wah.
        /// </summary>
        private static void RemoveGunCageMemberDataHandler(ref int nextState, ref int exitState, ref int reserved, ref UpdateGunCageDisplayMemberDataHandler observed, ref UpdateGunCageDisplayMemberDataHandler expected, ref UpdateGunCageDisplayMemberDataHandler updated, LiveSyncServer server, UpdateGunCageDisplayMemberDataHandler handler)
        {
            observed = server.wah;
            expected = observed;
            updated = (UpdateGunCageDisplayMemberDataHandler)Delegate.Remove(expected, handler);
            observed = Interlocked.CompareExchange(ref server.wah, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 23 : 22;
        }

        /// <summary>
        /// Retry for adding to was, starting from the list that the previous exchange reported.
        /// </summary>
        private static void RetryAddSaveSettingHandler(ref int nextState, ref int exitState, ref int reserved, ref SaveSettingHandler observed, ref SaveSettingHandler expected, ref SaveSettingHandler updated, LiveSyncServer server, SaveSettingHandler handler)
        {
            expected = observed;
            updated = (SaveSettingHandler)Delegate.Combine(expected, handler);
            observed = Interlocked.CompareExchange(ref server.was, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 86 : 85;
        }

        /// <summary>
        /// Ends a member-data subscription change with exitState 0.
        /// </summary>
        private static void ExitMemberDataHandlerChange(ref int nextState, ref int exitState, ref int reserved, ref MemberDataChangedHandler observed, ref MemberDataChangedHandler expected, ref MemberDataChangedHandler updated, LiveSyncServer server, MemberDataChangedHandler handler)
        {
            exitState = 0;
        }

        /// <summary>
        /// Retry for adding to waq after a competing write.
        /// </summary>
        private static void RetryAddUserTagTypeHandler(ref int nextState, ref int exitState, ref int reserved, ref UpdateUserTagTypeHandler observed, ref UpdateUserTagTypeHandler expected, ref UpdateUserTagTypeHandler updated, LiveSyncServer server, UpdateUserTagTypeHandler handler)
        {
            expected = observed;
            updated = (UpdateUserTagTypeHandler)Delegate.Combine(expected, handler);
            observed = Interlocked.CompareExchange(ref server.waq, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 74 : 73;
        }

        /// <summary>
        /// Ends the run-closure branch with exitState 0 and leaves the closure values as assigned.
        /// </summary>
        private static void ExitRunClosure(ref int nextState, ref int exitState, ref int reserved, ref byv closure, LiveSyncServer server, CancellationToken token)
        {
            exitState = 0;
        }

        /// <summary>
        /// Step for a path that only logs and finishes with exitState 0.
        /// </summary>
        private static void LogNotImplemented(ref int nextState, ref int exitState, ref int reserved, LiveSyncServer server)
        {
            // Logged at Information level; the step does no other work on this path.
            server._Log.LogInformation("Not implemented yet...");
            exitState = 0;
        }

        /// <summary>
        /// Drops the server's socket reference without calling Close or Dispose on it.
        /// </summary>
        private static void ClearResponseSocket(ref int nextState, ref int exitState, ref int reserved, Exception error, ref NetMQRuntime runtime, ref Exception caught, LiveSyncServer server, CancellationToken token)
        {
            // After this, the other teardown steps see null and skip their Close and Dispose
            // calls.
            server._ResponseSocket = null;
            // Chooses the next step from whether Information logging is enabled, so the log step
            // can be skipped.
            nextState = server._Log.IsEnabled(LogLevel.Information) ? 107 : 108;
        }

        /// <summary>
        /// Ends a types-handler subscription change with exitState 0.
        /// </summary>
        private static void ExitSytarexTypesHandlerChange(ref int nextState, ref int exitState, ref int reserved, ref UpdateSytarexTypesHandler observed, ref UpdateSytarexTypesHandler expected, ref UpdateSytarexTypesHandler updated, LiveSyncServer server, UpdateSytarexTypesHandler handler)
        {
            exitState = 0;
        }

        /// <summary>
        /// First attempt to add to wak, using the same compare-exchange loop as the other subscribe
        /// steps.
        /// </summary>
        private static void AddMolliePaymentHandler(ref int nextState, ref int exitState, ref int reserved, ref UpdateGunCageDisplayMolliePaymentHandler observed, ref UpdateGunCageDisplayMolliePaymentHandler expected, ref UpdateGunCageDisplayMolliePaymentHandler updated, LiveSyncServer server, UpdateGunCageDisplayMolliePaymentHandler handler)
        {
            observed = server.wak;
            expected = observed;
            updated = (UpdateGunCageDisplayMolliePaymentHandler)Delegate.Combine(expected, handler);
            observed = Interlocked.CompareExchange(ref server.wak, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 38 : 37;
        }

        /// <summary>
        /// First attempt to remove from wae. RetryRemoveCcdtasHandler shares its success and
        /// failure codes.
        /// </summary>
        private static void RemoveCcdtasHandler(ref int nextState, ref int exitState, ref int reserved, ref CCDTASHandler observed, ref CCDTASHandler expected, ref CCDTASHandler updated, LiveSyncServer server, CCDTASHandler handler)
        {
            observed = server.wae;
            expected = observed;
            updated = (CCDTASHandler)Delegate.Remove(expected, handler);
            observed = Interlocked.CompareExchange(ref server.wae, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 5 : 4;
        }

        /// <summary>
        /// First attempt to remove from waf.
        /// </summary>
        private static void RemoveMemberDataHandler(ref int nextState, ref int exitState, ref int reserved, ref MemberDataChangedHandler observed, ref MemberDataChangedHandler expected, ref MemberDataChangedHandler updated, LiveSyncServer server, MemberDataChangedHandler handler)
        {
            observed = server.waf;
            expected = observed;
            updated = (MemberDataChangedHandler)Delegate.Remove(expected, handler);
            observed = Interlocked.CompareExchange(ref server.waf, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 11 : 10;
        }

        /// <summary>
        /// Disposes the response socket when one is present and then clears the field.
        /// </summary>
        private static void DisposeResponseSocket(ref int nextState, ref int exitState, ref int reserved, Exception error, ref NetMQRuntime runtime, ref Exception caught, LiveSyncServer server, CancellationToken token)
        {
            // Reads the field into a local so the null check and the Dispose act on the same
            // instance.
            ResponseSocket socket = server._ResponseSocket;
            // With no socket there is nothing to release, and control goes to its own step code.
            if (socket == null)
            {
                nextState = 106;
                return;
            }
            // Dispose comes before the field is cleared, so the field never shows null while the
            // socket is still open.
            socket.Dispose();
            // Clearing the field prevents a later teardown step from disposing the same instance
            // again.
            server._ResponseSocket = null;
            // Same logging branch as ClearResponseSocket.
            nextState = server._Log.IsEnabled(LogLevel.Information) ? 107 : 108;
        }

        /// <summary>
        /// Ends a cards-handler subscription change with exitState 0.
        /// </summary>
        private static void ExitSytarexCardsHandlerChange(ref int nextState, ref int exitState, ref int reserved, ref UpdateSytarexCardsHandler observed, ref UpdateSytarexCardsHandler expected, ref UpdateSytarexCardsHandler updated, LiveSyncServer server, UpdateSytarexCardsHandler handler)
        {
            exitState = 0;
        }

        /// <summary>
        /// Logs that the runtime is finalized and finishes with exitState 3, like ExitRun.
        /// </summary>
        private static void LogRuntimeFinalized(ref int nextState, ref int exitState, ref int reserved, Exception error, ref NetMQRuntime runtime, ref Exception caught, LiveSyncServer server, CancellationToken token)
        {
            server._Log.LogInformation("NetMQRuntime for the LiveSyncServer is finalized.");
            exitState = 3;
        }

        /// <summary>
        /// Ends a gun-cage member-data subscription change with exitState 0.
        /// </summary>
        private static void ExitGunCageMemberDataHandlerChange(ref int nextState, ref int exitState, ref int reserved, ref UpdateGunCageDisplayMemberDataHandler observed, ref UpdateGunCageDisplayMemberDataHandler expected, ref UpdateGunCageDisplayMemberDataHandler updated, LiveSyncServer server, UpdateGunCageDisplayMemberDataHandler handler)
        {
            exitState = 0;
        }

        /// <summary>
        /// Ends a user-tag subscription change with exitState 0.
        /// </summary>
        private static void ExitUserTagHandlerChange(ref int nextState, ref int exitState, ref int reserved, ref UpdateUserTagHandler observed, ref UpdateUserTagHandler expected, ref UpdateUserTagHandler updated, LiveSyncServer server, UpdateUserTagHandler handler)
        {
            exitState = 0;
        }

        /// <summary>
        /// Retry for removing from wae, built from the value that the failed exchange returned.
        /// </summary>
        private static void RetryRemoveCcdtasHandler(ref int nextState, ref int exitState, ref int reserved, ref CCDTASHandler observed, ref CCDTASHandler expected, ref CCDTASHandler updated, LiveSyncServer server, CCDTASHandler handler)
        {
            expected = observed;
            updated = (CCDTASHandler)Delegate.Remove(expected, handler);
            observed = Interlocked.CompareExchange(ref server.wae, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 5 : 4;
        }

        /// <summary>
        /// Teardown exit that writes exitState 0, unlike ExitRun, which writes 3.
        /// </summary>
        private static void ExitRunAlternate(ref int nextState, ref int exitState, ref int reserved, Exception error, ref NetMQRuntime runtime, ref Exception caught, LiveSyncServer server, CancellationToken token)
        {
            exitState = 0;
        }

        /// <summary>
        /// Sets up the bzm async state machine with the server and the (string, bool) result,
        /// starts it, and returns its Task.
        /// </summary>
        private static Task StartResultHandling(ref int nextState, ref int exitState, ref int reserved, ref bzm stateMachine, LiveSyncServer server, ValueTuple<string, bool> result)
        {
            // A new builder is created for each call, so every start gets its own Task.
            stateMachine.wcf = AsyncTaskMethodBuilder.Create();
            stateMachine.wcg = server;
            stateMachine.result = result;
            // Every field is assigned before Start, because AsyncTaskMethodBuilder.Start runs the
            // machine synchronously on the caller's thread up to its first incomplete await.
            stateMachine.wce = -1;
            // The machine is passed by ref, so Start works on this caller's copy.
            stateMachine.wcf.Start(ref stateMachine);
            // Task is read after Start, so it may already be complete if the machine ran to the
            // end synchronously.
            Task task = stateMachine.wcf.Task;
            exitState = 0;
            return task;
        }

        /// <summary>
        /// Retry for removing from wag after a lost race.
        /// </summary>
        private static void RetryRemoveAttendanceHandler(ref int nextState, ref int exitState, ref int reserved, ref AttendanceDataChangedHandler observed, ref AttendanceDataChangedHandler expected, ref AttendanceDataChangedHandler updated, LiveSyncServer server, AttendanceDataChangedHandler handler)
        {
            expected = observed;
            updated = (AttendanceDataChangedHandler)Delegate.Remove(expected, handler);
            observed = Interlocked.CompareExchange(ref server.wag, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 17 : 16;
        }

        /// <summary>
        /// Another exit for a cards-handler subscription change, also writing exitState 0.
        /// </summary>
        private static void ExitSytarexCardsHandlerChangeAlternate(ref int nextState, ref int exitState, ref int reserved, ref UpdateSytarexCardsHandler observed, ref UpdateSytarexCardsHandler expected, ref UpdateSytarexCardsHandler updated, LiveSyncServer server, UpdateSytarexCardsHandler handler)
        {
            exitState = 0;
        }

        /// <summary>
        /// Retry for removing from waq. It shares its success and failure codes with
        /// RemoveUserTagTypeHandler.
        /// </summary>
        private static void RetryRemoveUserTagTypeHandler(ref int nextState, ref int exitState, ref int reserved, ref UpdateUserTagTypeHandler observed, ref UpdateUserTagTypeHandler expected, ref UpdateUserTagTypeHandler updated, LiveSyncServer server, UpdateUserTagTypeHandler handler)
        {
            expected = observed;
            updated = (UpdateUserTagTypeHandler)Delegate.Remove(expected, handler);
            observed = Interlocked.CompareExchange(ref server.waq, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 77 : 76;
        }

        /// <summary>
        /// Retry for removing from wam, using the value that the last exchange reported.
        /// </summary>
        private static void RetryRemoveSytarexTypesHandler(ref int nextState, ref int exitState, ref int reserved, ref UpdateSytarexTypesHandler observed, ref UpdateSytarexTypesHandler expected, ref UpdateSytarexTypesHandler updated, LiveSyncServer server, UpdateSytarexTypesHandler handler)
        {
            expected = observed;
            updated = (UpdateSytarexTypesHandler)Delegate.Remove(expected, handler);
            observed = Interlocked.CompareExchange(ref server.wam, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 53 : 52;
        }

        /// <summary>
        /// Another exit for a gun-cage member-data subscription change, writing exitState 0.
        /// </summary>
        private static void ExitGunCageMemberDataHandlerChangeAlternate(ref int nextState, ref int exitState, ref int reserved, ref UpdateGunCageDisplayMemberDataHandler observed, ref UpdateGunCageDisplayMemberDataHandler expected, ref UpdateGunCageDisplayMemberDataHandler updated, LiveSyncServer server, UpdateGunCageDisplayMemberDataHandler handler)
        {
            exitState = 0;
        }

        /// <summary>
        /// Ends an alert-message subscription change with exitState 0.
        /// </summary>
        private static void ExitAlertMessageHandlerChange(ref int nextState, ref int exitState, ref int reserved, ref UpdateGunCageDisplayAlertMesssageHandler observed, ref UpdateGunCageDisplayAlertMesssageHandler expected, ref UpdateGunCageDisplayAlertMesssageHandler updated, LiveSyncServer server, UpdateGunCageDisplayAlertMesssageHandler handler)
        {
            exitState = 0;
        }

        /// <summary>
        /// Retry for removing from waj after a competing update.
        /// </summary>
        private static void RetryRemoveShoppingBasketHandler(ref int nextState, ref int exitState, ref int reserved, ref UpdateGunCageDisplayShoppingBasketHandler observed, ref UpdateGunCageDisplayShoppingBasketHandler expected, ref UpdateGunCageDisplayShoppingBasketHandler updated, LiveSyncServer server, UpdateGunCageDisplayShoppingBasketHandler handler)
        {
            expected = observed;
            updated = (UpdateGunCageDisplayShoppingBasketHandler)Delegate.Remove(expected, handler);
            observed = Interlocked.CompareExchange(ref server.waj, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 35 : 34;
        }

        /// <summary>
        /// Another exit for a save-setting subscription change, writing exitState 0.
        /// </summary>
        private static void ExitSaveSettingHandlerChangeAlternate(ref int nextState, ref int exitState, ref int reserved, ref SaveSettingHandler observed, ref SaveSettingHandler expected, ref SaveSettingHandler updated, LiveSyncServer server, SaveSettingHandler handler)
        {
            exitState = 0;
        }

        /// <summary>
        /// Full shutdown of the response socket: it signals the engine, closes and disposes the
        /// socket, then clears the field.
        /// </summary>
        private static void ShutdownResponseSocket(ref int nextState, ref int exitState, ref int reserved, Exception error, ref NetMQRuntime runtime, ref Exception caught, LiveSyncServer server, CancellationToken token)
        {
            // Both completion notices go out before the socket is checked, so the engine is told
            // even when no socket exists.
            App.Engine.LiveSyncReceiveCompleted();
            App.Engine.LiveSyncSendCompleted();
            // With no socket, the step goes straight to the code that skips Close and Dispose.
            ResponseSocket socket = server._ResponseSocket;
            if (socket == null)
            {
                nextState = 105;
                return;
            }
            // Close runs before Dispose on the same socket.
            socket.Close();
            // The field is read again after Close. If it has become null, Dispose is skipped and
            // the step takes the same code as a missing socket in DisposeResponseSocket.
            ResponseSocket closedSocket = server._ResponseSocket;
            if (closedSocket == null)
            {
                nextState = 106;
                return;
            }
            // Disposes the instance just re-read and then clears the field, so no later step
            // releases it a second time.
            closedSocket.Dispose();
            server._ResponseSocket = null;
            // Information logging decides whether the finalize log step runs next.
            nextState = server._Log.IsEnabled(LogLevel.Information) ? 107 : 108;
        }

        /// <summary>
        /// First attempt to remove a subscriber from waq. Any competing write since the read sends
        /// the step to its retry.
        /// </summary>
        private static void RemoveUserTagTypeHandler(ref int nextState, ref int exitState, ref int reserved, ref UpdateUserTagTypeHandler observed, ref UpdateUserTagTypeHandler expected, ref UpdateUserTagTypeHandler updated, LiveSyncServer server, UpdateUserTagTypeHandler handler)
        {
            observed = server.waq;
            expected = observed;
            updated = (UpdateUserTagTypeHandler)Delegate.Remove(expected, handler);
            observed = Interlocked.CompareExchange(ref server.waq, updated, expected);
            nextState = ReferenceEquals(observed, expected) ? 77 : 76;
        }
    }
}
