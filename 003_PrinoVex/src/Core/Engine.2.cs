/*
 * Static step helpers for Engine. Every helper takes three ref ints, i, j and k, and reports where
 * control goes next by writing them. Some set i to a next step number, often picked by a
 * condition. Others set j, usually to 0 after a plain step, and a few set 3, 4 or 5, sometimes
 * with k. Most helpers add or remove an event handler with a compare-and-swap: each returns one
 * step value when its swap lands and the value one lower when another thread changed the field
 * first, so the caller can run it again with the refreshed l. The rest raise events from a local
 * snapshot, read or store engine fields, start async state machines, open files or walk PDF pages
 * and a MemberData list, or record canteen report results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Parsing;

namespace PrinoVex.Core;

internal partial class Engine
{
#pragma warning disable CA1416
    /// <summary>
    /// Adds handler to the tow event without a lock. This variant never reads engine.tow itself, so
    /// l must already hold the field value when it is called. The new list is stored only if tow
    /// still equals m. Otherwise CompareExchange leaves tow alone and returns the newer value into
    /// l, ready for the next attempt.
    /// </summary>
    static void DaylightTimeStructgetPayloadNames(ref int i, ref int j, ref int k, ref Engine.DeltaSyncReceivingHandler l, ref Engine.DeltaSyncReceivingHandler m, ref Engine.DeltaSyncReceivingHandler n, Engine engine, Engine.DeltaSyncReceivingHandler handler)
    {
        Engine.DeltaSyncReceivingHandler current = l;
        m = current;
        Engine.DeltaSyncReceivingHandler combined = @Delegate.Combine(m, handler) as Engine.DeltaSyncReceivingHandler;
        n = combined;
        Engine.DeltaSyncReceivingHandler previous = @Interlocked.CompareExchange(ref engine.tow, n, m);
        l = previous;
        // Because (-1) * (-1) is 1, this works out to flag - 1 + 86. A swap that landed (l is the
        // same object as m) gives 86. A lost race gives 85, and l then already holds the fresh
        // value to retry with.
        int next = ((l == (object)m ? 1 : 0) + -1) * -1 * -1 + 86;
        i = next;
    }

    /// <summary>
    /// Leaves the handler, the three ref delegates and the wallet event untouched; the only effect
    /// is setting j to 0.
    /// </summary>
    static void LIBFLAGFHIDDENSharedLong(ref int i, ref int j, ref int k, ref Engine.WalletChanged l, ref Engine.WalletChanged m, ref Engine.WalletChanged n, Engine engine, Engine.WalletChanged handler)
    {
        j = 0;
    }

    /// <summary>
    /// Stores whatever StartEmailService returns into _emailService, replacing any earlier
    /// reference, then sets j to 0.
    /// </summary>
    static void getModuleVersionIdStaticIndexRangePartitioner(ref int i, ref int j, ref int k, Engine engine)
    {
        engine._emailService = engine.StartEmailService();
        j = 0;
    }

    /// <summary>
    /// One pass of a loop over a List&lt;MemberData&gt;. The enumerator is passed by ref so that
    /// MoveNext advances the caller's struct rather than a copy that would be thrown away.
    /// </summary>
    static void getUnderlyingSystemTypeFusion(ref int i, ref int j, ref int k, Exception ex, ref List<MemberData>.Enumerator enumerator, Engine engine)
    {
        // Current is disposed before advancing, so every element the walk reaches is disposed
        // once. Current only holds an element after a MoveNext that returned true, so the caller
        // must advance once before the first pass.
        enumerator.Current.Dispose();
        // When another element exists the value is 1 * -2 + 333 = 331. When the list is exhausted
        // it is 0 * -2 + 333 = 333.
        int next = (enumerator.MoveNext() ? 1 : 0) * -2 + 333;
        i = next;
    }

    /// <summary>
    /// Raises the tpk event with engine as sender and EventArgs.Empty. The handler is copied into a
    /// local before the null check, so a handler removed on another thread between the check and
    /// the call cannot turn into a call on null.
    /// </summary>
    static void IsGenericMethodDefinitiongetHashElements(ref int i, ref int j, ref int k, Engine engine)
    {
        Engine.DatabaseSendingDataHandler handler = engine.tpk;
        if (handler == null)
        {
            j = 0;
            return;
        }
        handler(engine, EventArgs.Empty);
        j = 0;
    }

    /// <summary>
    /// Only picks the next step from _LoggedOnUserList: a non-empty list yields 323 and an empty
    /// one yields 322. The returned MemberData is always default.
    /// </summary>
    static MemberData getXsdTypeDNM(ref int i, ref int j, ref int k, Engine engine)
    {
        int next = (engine._LoggedOnUserList.Count > 0 ? 1 : 0) * 1 + 322;
        i = next;
        return default(MemberData);
    }

    /// <summary>
    /// Does nothing with the PP_WalletChanged handler or the ref delegates; the only effect is
    /// setting j to 0.
    /// </summary>
    static void SetSignatureGetSatelliteAssembly(ref int i, ref int j, ref int k, ref Engine.PP_WalletChanged l, ref Engine.PP_WalletChanged m, ref Engine.PP_WalletChanged n, Engine engine, Engine.PP_WalletChanged handler)
    {
        j = 0;
    }

    /// <summary>
    /// Sets j to 4 and k to 443 and returns null. None of the stream, document, page or timestamp
    /// refs are changed, so they keep whatever the caller holds.
    /// </summary>
    static string REQUIRESNEWsetResourceManagerControl(ref int i, ref int j, ref int k, Exception ex, ref FileStream inputStream, ref PdfLoadedDocument loadedDocument, ref IEnumerator pageEnumerator, ref PdfLoadedPage page, ref IDisposable disposable, ref DateTime timestamp, ref FileStream outputStream, string path, string s)
    {
        j = 4;
        k = 443;
        return default(string);
    }

    /// <summary>
    /// Removes handler from tpf. Unlike the variant at the top, this one loads engine.tpf into l
    /// itself, so every call starts from the field's current value.
    /// </summary>
    static void setMethodNameDefineManifestResource(ref int i, ref int j, ref int k, ref Engine.PaymentProcessorReceiveCompletedHandler l, ref Engine.PaymentProcessorReceiveCompletedHandler m, ref Engine.PaymentProcessorReceiveCompletedHandler n, Engine engine, Engine.PaymentProcessorReceiveCompletedHandler handler)
    {
        Engine.PaymentProcessorReceiveCompletedHandler field = engine.tpf;
        l = field;
        Engine.PaymentProcessorReceiveCompletedHandler current = l;
        m = current;
        // Delegate.Remove returns the list without the last occurrence of handler. If the handler
        // is absent it returns the same list, and it returns null when nothing remains, which
        // clears the event.
        Engine.PaymentProcessorReceiveCompletedHandler removed = @Delegate.Remove(m, handler) as Engine.PaymentProcessorReceiveCompletedHandler;
        n = removed;
        field = @Interlocked.CompareExchange(ref engine.tpf, n, m);
        l = field;
        // The same flag - 1 + base form: a landed swap gives 143 and contention gives 142.
        int next = ((l == (object)m ? 1 : 0) + -1) * -1 * -1 + 143;
        i = next;
    }

    /// <summary>
    /// Adds to the top field (LiveSyncClientCountChanged). l must be loaded by the caller. The
    /// result is 44 when the swap lands and 43 when it must be retried.
    /// </summary>
    static void CatchTypeToByte(ref int i, ref int j, ref int k, ref Engine.LiveSyncClientCountChanged l, ref Engine.LiveSyncClientCountChanged m, ref Engine.LiveSyncClientCountChanged n, Engine engine, Engine.LiveSyncClientCountChanged handler)
    {
        Engine.LiveSyncClientCountChanged current = l;
        m = current;
        Engine.LiveSyncClientCountChanged combined = @Delegate.Combine(m, handler) as Engine.LiveSyncClientCountChanged;
        n = combined;
        Engine.LiveSyncClientCountChanged previous = @Interlocked.CompareExchange(ref engine.top, n, m);
        l = previous;
        int next = ((l == (object)m ? 1 : 0) + -1) * -1 * -1 + 44;
        i = next;
    }

    /// <summary>
    /// Returns _isGunCage as it is read at that moment, with no locking, and sets j to 0.
    /// </summary>
    static bool getDenySetInstanceDisallowApplicationBaseProbing(ref int i, ref int j, ref int k, Engine engine)
    {
        bool result = engine._isGunCage;
        j = 0;
        return result;
    }

    /// <summary>
    /// Stores value into tqa and raises no event; the only other effect is setting j to 0.
    /// </summary>
    static void GetRectArraygetBuildVersion(ref int i, ref int j, ref int k, Engine engine, bool value)
    {
        engine.tqa = value;
        j = 0;
    }

    /// <summary>
    /// Stores value into tqe, which is held as object, so value types arrive boxed.
    /// </summary>
    static void XmlNamespaceEncoderMatchAnyKeyword(ref int i, ref int j, ref int k, Engine engine, object value)
    {
        engine.tqe = value;
        j = 0;
    }

#pragma warning disable IDE0060
    /// <summary>
    /// Takes no input besides the step refs and only clears j.
    /// </summary>
    static void getExceptionObjectNextActivator(ref int i, ref int j, ref int k)
    {
        j = 0;
    }
#pragma warning restore IDE0060

    /// <summary>
    /// Starts the bqx async state machine that produces a DatabaseEngine. The builder, engine and
    /// state -1 are written into l before Start, because Start runs the machine's first segment
    /// synchronously on the calling thread and would otherwise see unset fields.
    /// </summary>
    static Task<DatabaseEngine> getYearMonthPatternConcurrentStackFastPopFailed(ref int i, ref int j, ref int k, ref Engine.bqx l, Engine engine)
    {
        l.tqo = AsyncTaskMethodBuilder<DatabaseEngine>.Create();
        l.tqp = engine;
        l.tqn = -1;
        l.tqo.Start(ref l);
        // The task is read from the builder after Start. It may already be complete if the machine
        // finished without suspending.
        Task<DatabaseEngine> result = l.tqo.Task;
        j = 0;
        return result;
    }

    /// <summary>
    /// Ignores the OnStopBusyIndicator handler and the ref delegates; only j is set to 0.
    /// </summary>
    static void getDayOfYearImportAsArm(ref int i, ref int j, ref int k, ref Engine.OnStopBusyIndicatorHandler l, ref Engine.OnStopBusyIndicatorHandler m, ref Engine.OnStopBusyIndicatorHandler n, Engine engine, Engine.OnStopBusyIndicatorHandler handler)
    {
        j = 0;
    }

    /// <summary>
    /// Returns null and sets j to 3, leaving every path, stream, document and error ref exactly as
    /// the caller had them.
    /// </summary>
    static string DictionaryValueCollectionIsLetter(ref int i, ref int j, ref int k, Exception ex, ref string outputPath, ref PdfDocument document, ref FileStream firstStream, ref FileStream secondStream, ref Stream[] streams, ref object[] items, ref FileStream outputStream, ref Exception error, ref string result, string firstPath, string secondPath, string targetPath, ref DateTime timestamp, Engine engine)
    {
        j = 3;
        return default(string);
    }

    /// <summary>
    /// Hands back whatever the caller has accumulated in result, which is null if it was never set,
    /// and sets j to 0.
    /// </summary>
    static string MulticastDelegateAdjustToUniversal(ref int i, ref int j, ref int k, Exception ex, ref string outputPath, ref PdfDocument document, ref FileStream firstStream, ref FileStream secondStream, ref Stream[] streams, ref object[] items, ref FileStream outputStream, ref Exception error, ref string result, string firstPath, string secondPath, string targetPath, ref DateTime timestamp, Engine engine)
    {
        string value = result;
        j = 0;
        return value;
    }

#pragma warning disable IDE0060
    /// <summary>
    /// Raises tpl from a local snapshot. With no subscribers it returns without calling anything.
    /// </summary>
    static void GetPropertiesIDispatchImplAttribute(ref int i, ref int j, ref int k, Engine engine)
    {
        Engine.DatabaseSendCompletedHandler handler = engine.tpl;
        if (handler == null)
        {
            j = 0;
            return;
        }

        handler(engine, EventArgs.Empty);
        j = 0;
    }
#pragma warning restore IDE0060

    /// <summary>
    /// Opens firstPath read-only. FileMode.Open throws FileNotFoundException when the file is
    /// missing, in which case firstStream is not assigned and i is not set. The open stream stays
    /// in firstStream for the caller to close.
    /// </summary>
    static string GetEnvoySinkMissing(ref int i, ref int j, ref int k, Exception ex, ref string outputPath, ref PdfDocument document, ref FileStream firstStream, ref FileStream secondStream, ref Stream[] streams, ref object[] items, ref FileStream outputStream, ref Exception error, ref string result, string firstPath, string secondPath, string targetPath, ref DateTime timestamp, Engine engine)
    {
        firstStream = new FileStream(firstPath, FileMode.Open, FileAccess.Read);
        i = 410;
        return default(string);
    }

    /// <summary>
    /// Sets j to 4 and k to 420 and returns null, changing none of the merge refs.
    /// </summary>
    static string typekindgetTickCount(ref int i, ref int j, ref int k, Exception ex, ref string outputPath, ref PdfDocument document, ref FileStream firstStream, ref FileStream secondStream, ref Stream[] streams, ref object[] items, ref FileStream outputStream, ref Exception error, ref string result, string firstPath, string secondPath, string targetPath, ref DateTime timestamp, Engine engine)
    {
        j = 4;
        k = 420;
        return default(string);
    }

    /// <summary>
    /// Removes handler from tpj, using the l the caller supplied. The result is 167 when the swap
    /// lands and 166 on contention.
    /// </summary>
    static void CachePathValuegetLocalIndex(ref int i, ref int j, ref int k, ref Engine.DatabaseReceiveCompletedHandler l, ref Engine.DatabaseReceiveCompletedHandler m, ref Engine.DatabaseReceiveCompletedHandler n, Engine engine, Engine.DatabaseReceiveCompletedHandler handler)
    {
        Engine.DatabaseReceiveCompletedHandler current = l;
        m = current;
        Engine.DatabaseReceiveCompletedHandler removed = @Delegate.Remove(m, handler) as Engine.DatabaseReceiveCompletedHandler;
        n = removed;
        Engine.DatabaseReceiveCompletedHandler previous = @Interlocked.CompareExchange(ref engine.tpj, n, m);
        l = previous;
        int next = ((l == (object)m ? 1 : 0) + -1) * -1 * -1 + 167;
        i = next;
    }

    /// <summary>
    /// Returns _reportRangeUsage unchanged and sets j to 0.
    /// </summary>
    static bool EventSourceSettingsGetExceptionPointers(ref int i, ref int j, ref int k, Engine engine)
    {
        bool result = engine._reportRangeUsage;
        j = 0;
        return result;
    }

    /// <summary>
    /// Directory.CreateDirectory creates every missing folder along path and does nothing when it
    /// already exists. It throws on an invalid path or denied access. Although path is passed by
    /// ref, it is returned unchanged.
    /// </summary>
    static string RecentDNNd(ref int i, ref int j, ref int k, ref string path)
    {
        Directory.CreateDirectory(path);
        string result = path;
        j = 0;
        return result;
    }

    /// <summary>
    /// Adds handler to tpb, loading the field into l first. The result is 116 when the swap lands
    /// and 115 when it must be retried.
    /// </summary>
    static void VARFLAGFDEFAULTCOLLELEMGetGenericParamProps(ref int i, ref int j, ref int k, ref Engine.LiveSyncReceiveCompletedHandler l, ref Engine.LiveSyncReceiveCompletedHandler m, ref Engine.LiveSyncReceiveCompletedHandler n, Engine engine, Engine.LiveSyncReceiveCompletedHandler handler)
    {
        Engine.LiveSyncReceiveCompletedHandler field = engine.tpb;
        l = field;
        Engine.LiveSyncReceiveCompletedHandler current = l;
        m = current;
        Engine.LiveSyncReceiveCompletedHandler combined = @Delegate.Combine(m, handler) as Engine.LiveSyncReceiveCompletedHandler;
        n = combined;
        field = @Interlocked.CompareExchange(ref engine.tpb, n, m);
        l = field;
        int next = ((l == (object)m ? 1 : 0) + -1) * -1 * -1 + 116;
        i = next;
    }

#pragma warning disable IDE0060
    /// <summary>
    /// Adds to tok with a caller-supplied l. The result is 14 when the swap lands and 13 on
    /// contention.
    /// </summary>
    static void ConstrainedCopygetCurrentEncoding(ref int i, ref int j, ref int k, ref Engine.DbStatusMessageChanged l, ref Engine.DbStatusMessageChanged m, ref Engine.DbStatusMessageChanged n, Engine engine, Engine.DbStatusMessageChanged handler)
    {
        Engine.DbStatusMessageChanged current = l;
        m = current;
        Engine.DbStatusMessageChanged combined = @Delegate.Combine(m, handler) as Engine.DbStatusMessageChanged;
        n = combined;
        Engine.DbStatusMessageChanged previous = @Interlocked.CompareExchange(ref engine.tok, n, m);
        l = previous;
        int next = ((l == (object)m ? 1 : 0) + -1) * -1 * -1 + 14;
        i = next;
    }
#pragma warning restore IDE0060

    /// <summary>
    /// Ignores the handler and the ref delegates; only j is set to 0.
    /// </summary>
    static void ArraySinglePrimitiveShadowCopyFilesValue(ref int i, ref int j, ref int k, ref Engine.PaymentProcessorReceiveCompletedHandler l, ref Engine.PaymentProcessorReceiveCompletedHandler m, ref Engine.PaymentProcessorReceiveCompletedHandler n, Engine engine, Engine.PaymentProcessorReceiveCompletedHandler handler)
    {
        j = 0;
    }

    /// <summary>
    /// Adds to toz with a caller-supplied l. The result is 104 when the swap lands and 103 when
    /// another thread changed toz first.
    /// </summary>
    static void DXYNEnvoyTerminatorSink(ref int i, ref int j, ref int k, ref Engine.DeltaSyncSendCompletedHandler l, ref Engine.DeltaSyncSendCompletedHandler m, ref Engine.DeltaSyncSendCompletedHandler n, Engine engine, Engine.DeltaSyncSendCompletedHandler handler)
    {
        Engine.DeltaSyncSendCompletedHandler current = l;
        m = current;
        Engine.DeltaSyncSendCompletedHandler combined = @Delegate.Combine(m, handler) as Engine.DeltaSyncSendCompletedHandler;
        n = combined;
        Engine.DeltaSyncSendCompletedHandler previous = @Interlocked.CompareExchange(ref engine.toz, n, m);
        l = previous;
        int next = ((l == (object)m ? 1 : 0) + -1) * -1 * -1 + 104;
        i = next;
    }

    /// <summary>
    /// Adds handler to tpp after loading the field, giving 200 or 199. The helper further down
    /// removes from the same field, giving 203 or 202.
    /// </summary>
    static void MemberChildGetMilliseconds(ref int i, ref int j, ref int k, ref Engine.PP_SalesDataHistoryChanged l, ref Engine.PP_SalesDataHistoryChanged m, ref Engine.PP_SalesDataHistoryChanged n, Engine engine, Engine.PP_SalesDataHistoryChanged handler)
    {
        Engine.PP_SalesDataHistoryChanged field = engine.tpp;
        l = field;
        Engine.PP_SalesDataHistoryChanged current = l;
        m = current;
        Engine.PP_SalesDataHistoryChanged combined = @Delegate.Combine(m, handler) as Engine.PP_SalesDataHistoryChanged;
        n = combined;
        field = @Interlocked.CompareExchange(ref engine.tpp, n, m);
        l = field;
        int next = ((l == (object)m ? 1 : 0) + -1) * -1 * -1 + 200;
        i = next;
    }

#pragma warning disable IDE0060
    /// <summary>
    /// Chooses the next step from firstStream alone: an opened stream gives 422 and null gives 423.
    /// Nothing else changes.
    /// </summary>
    static string WriteIntPtrUniversalSortableDateTimePattern(ref int i, ref int j, ref int k, Exception ex, ref string outputPath, ref PdfDocument document, ref FileStream firstStream, ref FileStream secondStream, ref Stream[] streams, ref object[] items, ref FileStream outputStream, ref Exception error, ref string result, string firstPath, string secondPath, string targetPath, ref DateTime timestamp, Engine engine)
    {
        int next = (firstStream != null ? 0 : 1) * 1 + 422;
        i = next;
        return default(string);
    }
#pragma warning restore IDE0060

    /// <summary>
    /// Adds to tpd after loading it into l. The result is 128 on success and 127 when the swap must
    /// be retried.
    /// </summary>
    static void PrepareApplicationStateCalendarWeekRule(ref int i, ref int j, ref int k, ref Engine.LiveSyncSendCompletedHandler l, ref Engine.LiveSyncSendCompletedHandler m, ref Engine.LiveSyncSendCompletedHandler n, Engine engine, Engine.LiveSyncSendCompletedHandler handler)
    {
        Engine.LiveSyncSendCompletedHandler field = engine.tpd;
        l = field;
        Engine.LiveSyncSendCompletedHandler current = l;
        m = current;
        Engine.LiveSyncSendCompletedHandler combined = @Delegate.Combine(m, handler) as Engine.LiveSyncSendCompletedHandler;
        n = combined;
        field = @Interlocked.CompareExchange(ref engine.tpd, n, m);
        l = field;
        int next = ((l == (object)m ? 1 : 0) + -1) * -1 * -1 + 128;
        i = next;
    }

    /// <summary>
    /// Adds to too with a caller-supplied l. The result is 38 when the swap lands and 37 on
    /// contention.
    /// </summary>
    static void StelemIDebuggerStepThroughAttribute(ref int i, ref int j, ref int k, ref Engine.TotalDiscoveredClientCountChanged l, ref Engine.TotalDiscoveredClientCountChanged m, ref Engine.TotalDiscoveredClientCountChanged n, Engine engine, Engine.TotalDiscoveredClientCountChanged handler)
    {
        Engine.TotalDiscoveredClientCountChanged current = l;
        m = current;
        Engine.TotalDiscoveredClientCountChanged combined = @Delegate.Combine(m, handler) as Engine.TotalDiscoveredClientCountChanged;
        n = combined;
        Engine.TotalDiscoveredClientCountChanged previous = @Interlocked.CompareExchange(ref engine.too, n, m);
        l = previous;
        int next = ((l == (object)m ? 1 : 0) + -1) * -1 * -1 + 38;
        i = next;
    }

    /// <summary>
    /// Ends the MemberData walk: the enumerator is disposed and j is set to 5. ex is not read.
    /// </summary>
    static void DeleteSubKeyIManifestInformation(ref int i, ref int j, ref int k, Exception ex, ref List<MemberData>.Enumerator enumerator, Engine engine)
    {
        enumerator.Dispose();
        j = 5;
    }

    /// <summary>
    /// Adds to tol (EngineStarted). The local current is reused to receive the CompareExchange
    /// result, which then goes into l. The result is 20 when the swap lands and 19 on contention.
    /// </summary>
    static void ComConversionLossAttributeMoveFile(ref int i, ref int j, ref int k, ref Engine.EngineStarted l, ref Engine.EngineStarted m, ref Engine.EngineStarted n, Engine engine, Engine.EngineStarted handler)
    {
        Engine.EngineStarted current = l;
        m = current;
        Engine.EngineStarted combined = @Delegate.Combine(m, handler) as Engine.EngineStarted;
        n = combined;
        current = @Interlocked.CompareExchange(ref engine.tol, n, m);
        l = current;
        int next = ((l == (object)m ? 1 : 0) + -1) * -1 * -1 + 20;
        i = next;
    }

    /// <summary>
    /// Adds to toj with a caller-supplied l. The result is 8 on success and 7 when the swap must
    /// run again.
    /// </summary>
    static void getCheckSumAlgorithmIdLastImmediateValue(ref int i, ref int j, ref int k, ref Engine.OnStopBusyIndicatorHandler l, ref Engine.OnStopBusyIndicatorHandler m, ref Engine.OnStopBusyIndicatorHandler n, Engine engine, Engine.OnStopBusyIndicatorHandler handler)
    {
        Engine.OnStopBusyIndicatorHandler current = l;
        m = current;
        Engine.OnStopBusyIndicatorHandler combined = @Delegate.Combine(m, handler) as Engine.OnStopBusyIndicatorHandler;
        n = combined;
        Engine.OnStopBusyIndicatorHandler previous = @Interlocked.CompareExchange(ref engine.toj, n, m);
        l = previous;
        int next = ((l == (object)m ? 1 : 0) + -1) * -1 * -1 + 8;
        i = next;
    }

    /// <summary>
    /// Adds to toi after loading the field itself. The result is 2 when the swap lands and 1 on
    /// contention.
    /// </summary>
    static void DebuggerDisplayAttributeInitializeSharedContext(ref int i, ref int j, ref int k, ref Engine.OnStartBusyIndicatorHandler l, ref Engine.OnStartBusyIndicatorHandler m, ref Engine.OnStartBusyIndicatorHandler n, Engine engine, Engine.OnStartBusyIndicatorHandler handler)
    {
        Engine.OnStartBusyIndicatorHandler field = engine.toi;
        l = field;
        Engine.OnStartBusyIndicatorHandler current = l;
        m = current;
        Engine.OnStartBusyIndicatorHandler combined = @Delegate.Combine(m, handler) as Engine.OnStartBusyIndicatorHandler;
        n = combined;
        field = @Interlocked.CompareExchange(ref engine.toi, n, m);
        l = field;
        int next = ((l == (object)m ? 1 : 0) + -1) * -1 * -1 + 2;
        i = next;
    }

    /// <summary>
    /// Starts the brq state machine with engine and state -1. Both are set before Start because
    /// Start runs the first segment immediately. It returns the builder's non-generic Task.
    /// </summary>
    static Task AssemblyDescriptionAttributeBuiltInPermissionFlag(ref int i, ref int j, ref int k, ref Engine.brq l, Engine engine)
    {
        l.tto = AsyncTaskMethodBuilder.Create();
        l.ttp = engine;
        l.ttn = -1;
        l.tto.Start(ref l);
        Task result = l.tto.Task;
        j = 0;
        return result;
    }

    /// <summary>
    /// Removes handler from tow, the same field the add helper at the top targets. l is supplied by
    /// the caller. The result is 89 when the swap lands and 88 on contention.
    /// </summary>
    static void StrongNameCodeGroupStackFrame(ref int i, ref int j, ref int k, ref Engine.DeltaSyncReceivingHandler l, ref Engine.DeltaSyncReceivingHandler m, ref Engine.DeltaSyncReceivingHandler n, Engine engine, Engine.DeltaSyncReceivingHandler handler)
    {
        Engine.DeltaSyncReceivingHandler current = l;
        m = current;
        Engine.DeltaSyncReceivingHandler removed = @Delegate.Remove(m, handler) as Engine.DeltaSyncReceivingHandler;
        n = removed;
        Engine.DeltaSyncReceivingHandler previous = @Interlocked.CompareExchange(ref engine.tow, n, m);
        l = previous;
        int next = ((l == (object)m ? 1 : 0) + -1) * -1 * -1 + 89;
        i = next;
    }

    /// <summary>
    /// Removes from tor after loading it into l. The result is 59 when the swap lands and 58 when
    /// another thread changed tor first.
    /// </summary>
    static void getRngResolveSystemPolicy(ref int i, ref int j, ref int k, ref Engine.PaymentProcessorClientCountChanged l, ref Engine.PaymentProcessorClientCountChanged m, ref Engine.PaymentProcessorClientCountChanged n, Engine engine, Engine.PaymentProcessorClientCountChanged handler)
    {
        Engine.PaymentProcessorClientCountChanged field = engine.tor;
        l = field;
        Engine.PaymentProcessorClientCountChanged current = l;
        m = current;
        Engine.PaymentProcessorClientCountChanged removed = @Delegate.Remove(m, handler) as Engine.PaymentProcessorClientCountChanged;
        n = removed;
        field = @Interlocked.CompareExchange(ref engine.tor, n, m);
        l = field;
        int next = ((l == (object)m ? 1 : 0) + -1) * -1 * -1 + 59;
        i = next;
    }

#pragma warning disable IDE0060
    /// <summary>
    /// The count is stored before the event fires so that handlers reading
    /// DeltaSyncServerClientCount see the new value. The event is raised even when the value did
    /// not change.
    /// </summary>
    static void EventResetModeFileDialogPermissionAttribute(ref int i, ref int j, ref int k, Engine engine, int value)
    {
        engine.DeltaSyncServerClientCount = value;
        Engine.DeltaSyncServerClientCountChanged handler = engine.tot;
        if (handler == null)
        {
            j = 0;
            return;
        }

        handler(engine, EventArgs.Empty);
        j = 0;
    }
#pragma warning restore IDE0060

    /// <summary>
    /// Stores value into tqd without raising any event and sets j to 0.
    /// </summary>
    static void VarEnumCreateType(ref int i, ref int j, ref int k, Engine engine, bool value)
    {
        engine.tqd = value;
        j = 0;
    }

    /// <summary>
    /// Records one canteen report response. The response's PdfReport is passed through
    /// ConversionHelper.Base64ToFile and the result is appended to CanteenReports.
    /// </summary>
    static void EncryptParseNumbers(ref int i, ref int j, ref int k, Engine engine, GetCanteenReportResponse response)
    {
        engine.CanteenReports.Add(ConversionHelper.Base64ToFile(response.PdfReport));
        // The flag is set by equality. For example, 3 responses from 3 connected clients gives
        // true and 2 of 3 gives false, and 4 of 3 also gives false. This method does not change
        // _CanteenResponseCount, so that count must be updated elsewhere for the flag to move.
        engine.AllTerminalsResponded = engine._CanteenResponseCount == engine.LiveSyncConnectedClientCount;
        j = 0;
    }

    /// <summary>
    /// Adds to tov with a caller-supplied l. The result is 80 when the swap lands and 79 on
    /// contention.
    /// </summary>
    static void VerifyContextQueryInterface(ref int i, ref int j, ref int k, ref Engine.DeltaSyncStatusUpdateHandler l, ref Engine.DeltaSyncStatusUpdateHandler m, ref Engine.DeltaSyncStatusUpdateHandler n, Engine engine, Engine.DeltaSyncStatusUpdateHandler handler)
    {
        Engine.DeltaSyncStatusUpdateHandler current = l;
        m = current;
        Engine.DeltaSyncStatusUpdateHandler combined = @Delegate.Combine(m, handler) as Engine.DeltaSyncStatusUpdateHandler;
        n = combined;
        Engine.DeltaSyncStatusUpdateHandler previous = @Interlocked.CompareExchange(ref engine.tov, n, m);
        l = previous;
        int next = ((l == (object)m ? 1 : 0) + -1) * -1 * -1 + 80;
        i = next;
    }

    /// <summary>
    /// Removes handler from tpm after loading the field. The result is 185 when the swap lands and
    /// 184 when it must be retried.
    /// </summary>
    static void getGlobalAssemblyCacheMarkAborted(ref int i, ref int j, ref int k, ref Engine.WalletChanged l, ref Engine.WalletChanged m, ref Engine.WalletChanged n, Engine engine, Engine.WalletChanged handler)
    {
        Engine.WalletChanged field = engine.tpm;
        l = field;
        Engine.WalletChanged current = l;
        m = current;
        Engine.WalletChanged removed = @Delegate.Remove(m, handler) as Engine.WalletChanged;
        n = removed;
        field = @Interlocked.CompareExchange(ref engine.tpm, n, m);
        l = field;
        int next = ((l == (object)m ? 1 : 0) + -1) * -1 * -1 + 185;
        i = next;
    }

    /// <summary>
    /// Ignores the PaymentProcessorServerClientCountChanged handler; only j is set to 0.
    /// </summary>
    static void NTAuthorityUseDefaultKeyContainer(ref int i, ref int j, ref int k, ref Engine.PaymentProcessorServerClientCountChanged l, ref Engine.PaymentProcessorServerClientCountChanged m, ref Engine.PaymentProcessorServerClientCountChanged n, Engine engine, Engine.PaymentProcessorServerClientCountChanged handler)
    {
        j = 0;
    }

    /// <summary>
    /// Replaces _messageQueue with a new MessageQueue, then branches on the label printer: 310 when
    /// _LabelPrinter is null and 311 when one is present.
    /// </summary>
    static void GetGenericParamPropsUnk(ref int i, ref int j, ref int k, Engine engine)
    {
        engine._messageQueue = new MessageQueue();
        int l = (engine._LabelPrinter == null ? 0 : 1) * 1 + 310;
        i = l;
    }

    /// <summary>
    /// Loads feedback_menu.png through ImageSource.FromFile. Every call builds a new ImageSource
    /// rather than reusing one.
    /// </summary>
    static ImageSource IPermissionVTUSERDEFINED(ref int i, ref int j, ref int k)
    {
        ImageSource result = ImageSource.FromFile("feedback_menu.png");
        j = 0;
        return result;
    }

    /// <summary>
    /// Ignores the DeltaSyncSending handler and the ref delegates; only j is set to 0.
    /// </summary>
    static void SpacingCombiningMarkgetHasInfo(ref int i, ref int j, ref int k, ref Engine.DeltaSyncSendingHandler l, ref Engine.DeltaSyncSendingHandler m, ref Engine.DeltaSyncSendingHandler n, Engine engine, Engine.DeltaSyncSendingHandler handler)
    {
        j = 0;
    }

#pragma warning disable IDE0060
    /// <summary>
    /// Returns the ILogger&lt;Engine&gt; held in _Log, widened to ILogger, and sets j to 0.
    /// </summary>
    static ILogger PermissionSetAttributeLifetimeEntry(ref int i, ref int j, ref int k, Engine engine)
    {
        ILogger<Engine> result = engine._Log;
        j = 0;
        return result;
    }

    /// <summary>
    /// Same order as the DeltaSync counterpart above: PaymentProcessorServerClientCount is stored
    /// first, then tou is raised from a local snapshot, so handlers read the updated count.
    /// </summary>
    static void BackgroundBlueGenericPar(ref int i, ref int j, ref int k, Engine engine, int value)
    {
        engine.PaymentProcessorServerClientCount = value;
        Engine.PaymentProcessorServerClientCountChanged handler = engine.tou;
        if (handler == null)
        {
            j = 0;
            return;
        }

        handler(engine, EventArgs.Empty);
        j = 0;
    }
#pragma warning restore IDE0060

    /// <summary>
    /// One step of a PDF page walk. Current is cast with as, so any entry that is not a
    /// PdfLoadedPage becomes null instead of throwing.
    /// </summary>
    static string getMembershipConditionSystemAlarm(ref int i, ref int j, ref int k, Exception ex, ref FileStream inputStream, ref PdfLoadedDocument loadedDocument, ref IEnumerator pageEnumerator, ref PdfLoadedPage page, ref IDisposable disposable, ref DateTime timestamp, ref FileStream outputStream, string path, string s)
    {
        PdfLoadedPage currentPage = pageEnumerator.Current as PdfLoadedPage;
        page = currentPage;
        // A page that was found gives 0 + 437 = 437. A null page gives 1 + 437 = 438.
        int l = (page != null ? 0 : 1) * 1 + 437;
        i = l;
        return default(string);
    }

#pragma warning disable IDE0060
    /// <summary>
    /// Stores value into tpy with no event raised and sets j to 0.
    /// </summary>
    static void SetMarshalArrayListEnumeratorSimple(ref int i, ref int j, ref int k, Engine engine, int value)
    {
        engine.tpy = value;
        j = 0;
    }

    /// <summary>
    /// Starts the bss state machine. Unlike the other starters it receives no engine, so only the
    /// builder and state -1 are set before Start runs its first segment.
    /// </summary>
    static Task ThreadPoolWorkQueueThreadLocalsgetDriveType(ref int i, ref int j, ref int k, ref Engine.bss l)
    {
        l.tyv = AsyncTaskMethodBuilder.Create();
        l.tyu = -1;
        l.tyv.Start(ref l);
        Task m = l.tyv.Task;
        j = 0;
        return m;
    }

    /// <summary>
    /// Removes handler from tpp after loading the field. The result is 203 when the swap lands and
    /// 202 on contention.
    /// </summary>
    static void ISymbolMethodEnvironmentStringExpressionSet(ref int i, ref int j, ref int k, ref Engine.PP_SalesDataHistoryChanged l, ref Engine.PP_SalesDataHistoryChanged m, ref Engine.PP_SalesDataHistoryChanged n, Engine engine, Engine.PP_SalesDataHistoryChanged handler)
    {
        Engine.PP_SalesDataHistoryChanged field = engine.tpp;
        l = field;
        Engine.PP_SalesDataHistoryChanged current = l;
        m = current;
        Engine.PP_SalesDataHistoryChanged removed = @Delegate.Remove(m, handler) as Engine.PP_SalesDataHistoryChanged;
        n = removed;
        field = @Interlocked.CompareExchange(ref engine.tpp, n, m);
        l = field;
        int next = ((l == (object)m ? 1 : 0) + -1) * -1 * -1 + 203;
        i = next;
    }

    /// <summary>
    /// Loads launcher_icon.png through ImageSource.FromFile, building a new ImageSource on every
    /// call.
    /// </summary>
    static ImageSource getTypeWalkFreeListResult(ref int i, ref int j, ref int k)
    {
        ImageSource result = ImageSource.FromFile("launcher_icon.png");
        j = 0;
        return result;
    }

    /// <summary>
    /// Starts the bsq state machine with engine and state -1, both set before Start, and returns
    /// its Task.
    /// </summary>
    static Task AtNmTokensParallelInvokeEnd(ref int i, ref int j, ref int k, ref Engine.bsq l, Engine engine)
    {
        l.tym = AsyncTaskMethodBuilder.Create();
        l.tyn = engine;
        l.tyl = -1;
        l.tym.Start(ref l);
        Task result = l.tym.Task;
        j = 0;
        return result;
    }

    /// <summary>
    /// Ignores the PaymentProcessorReceiveCompleted handler and the ref delegates; only j is set to
    /// 0.
    /// </summary>
    static void getInterfaceTypeTimeSpanArray(ref int i, ref int j, ref int k, ref Engine.PaymentProcessorReceiveCompletedHandler l, ref Engine.PaymentProcessorReceiveCompletedHandler m, ref Engine.PaymentProcessorReceiveCompletedHandler n, Engine engine, Engine.PaymentProcessorReceiveCompletedHandler handler)
    {
        j = 0;
    }

    /// <summary>
    /// Starts the brt state machine. startupTime, fromTimer and fromNetMQ are copied into the
    /// machine before Start, because its first synchronous segment may already read them.
    /// </summary>
    static Task WellKnownSidTypeFUNCFLAGFDISPLAYBIND(ref int i, ref int j, ref int k, ref Engine.brt l, Engine engine, DateTime startupTime, bool fromTimer, bool fromNetMQ)
    {
        l.tua = AsyncTaskMethodBuilder.Create();
        l.tub = engine;
        l.startupTime = startupTime;
        l.fromTimer = fromTimer;
        l.fromNetMQ = fromNetMQ;
        l.ttz = -1;
        l.tua.Start(ref l);
        Task result = l.tua.Task;
        j = 0;
        return result;
    }

    /// <summary>
    /// Removes handler from tpi after loading it into l. The result is 161 when the swap lands and
    /// 160 on contention.
    /// </summary>
    static void GenericAclApplicationManifestBytes(ref int i, ref int j, ref int k, ref Engine.DatabaseReceivingDataHandler l, ref Engine.DatabaseReceivingDataHandler m, ref Engine.DatabaseReceivingDataHandler n, Engine engine, Engine.DatabaseReceivingDataHandler handler)
    {
        Engine.DatabaseReceivingDataHandler field = engine.tpi;
        l = field;
        Engine.DatabaseReceivingDataHandler current = l;
        m = current;
        Engine.DatabaseReceivingDataHandler removed = @Delegate.Remove(m, handler) as Engine.DatabaseReceivingDataHandler;
        n = removed;
        field = @Interlocked.CompareExchange(ref engine.tpi, n, m);
        l = field;
        int next = ((l == (object)m ? 1 : 0) + -1) * -1 * -1 + 161;
        i = next;
    }

    /// <summary>
    /// Ignores the DeltaSyncSendCompleted handler and the ref delegates; only j is set to 0.
    /// </summary>
    static void mreadOnlySystemTimeZonesAddAssemblyEvidence(ref int i, ref int j, ref int k, ref Engine.DeltaSyncSendCompletedHandler l, ref Engine.DeltaSyncSendCompletedHandler m, ref Engine.DeltaSyncSendCompletedHandler n, Engine engine, Engine.DeltaSyncSendCompletedHandler handler)
    {
        j = 0;
    }
#pragma warning restore IDE0060
#pragma warning restore CA1416
}
