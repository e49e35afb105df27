/*
 * Static step helpers for the DatabaseEngine partial class, each sharing three ref ints with its
 * caller: state picks the next step, exit reports how a step ended, and resume names where to
 * continue after a handler. Most helpers start an async operation by storing a new
 * AsyncTaskMethodBuilder, the engine and the call's arguments in a machine value passed by ref,
 * then calling Start and handing back the builder's Task. Others add or remove event handlers
 * without locks, or choose the next state from a string, character or version comparison. The rest
 * handle exceptions by logging and flagging the engine, or name and write a zipped database
 * backup.
 */
using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Helpers;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PrinoVex.Database;
public partial class DatabaseEngine: IDisposable
{
    /// <summary>
    /// Starts an operation that yields a nullable list of AttendanceStatusType. The builder, the
    /// engine and the machine's state field are filled first. Start then runs the machine on the
    /// calling thread until it first has to wait, so the returned Task may already be complete or
    /// faulted. exit is set to 0 only after Start returns. Every other Task-returning helper below
    /// repeats this sequence with its own machine type and arguments.
    /// </summary>
    private static Task<List<AttendanceStatusType>?> ApplicationActivatorApplicationTrustCollection(ref int state, ref int exit, ref int resume, ref bed machine, DatabaseEngine? engine)
    {
        // The Task is read back from this same field after Start, so the builder has to live
        // inside the machine rather than in a local.
        machine.qqd = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.AttendanceStatusType>?>();
        machine.qqe = engine;
        machine.qqc = -1;
        // Start receives the machine by ref, so whatever the first run writes into it stays in the
        // caller's copy.
        machine.qqd.Start(ref machine);
        global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.AttendanceStatusType>?> result = machine.qqd.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Ends the step at once with exit 0. state, resume and text keep their values, and filename is
    /// not read.
    /// </summary>
    private static void getIsGuestConcurrentQueue(ref int state, ref int exit, ref int resume, ref string text, DatabaseEngine? engine, string filename)
    {
        exit = 0;
    }

    /// <summary>
    /// Starts a lookup yielding a nullable Target. targetName is copied into the machine before
    /// Start, because Start runs the machine immediately.
    /// </summary>
    private static Task<Target?> LastSubNodeTypePrevStack(ref int state, ref int exit, ref int resume, ref bho machine, DatabaseEngine? engine, string targetName)
    {
        machine.rfe = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::PrinoVex.Database.Models.Target?>();
        machine.rff = engine;
        machine.targetName = targetName;
        machine.rfd = -1;
        machine.rfe.Start(ref machine);
        global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.Target?> result = machine.rfe.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts a bool-returning operation with the given Queue copied into the machine alongside the
    /// engine.
    /// </summary>
    private static Task<bool> GetDayOfWeekNumberStyles(ref int state, ref int exit, ref int resume, ref bbe machine, DatabaseEngine? engine, Queue queue)
    {
        machine.qbp = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool>();
        machine.qbq = engine;
        machine.queue = queue;
        machine.qbo = -1;
        machine.qbp.Start(ref machine);
        global::System.Threading.Tasks.Task<bool> result = machine.qbp.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Chooses the next state with an exact, case-sensitive ordinal match. For example, value ".357
    /// / 38 Spec" gives 1 * 13 + 244 = 257, and any other string gives 244. A null value compares
    /// unequal and also gives 244 without throwing. The returned double is always 0, so the choice
    /// travels only through state.
    /// </summary>
    private static double GetTypeLibLcidXbox(ref int state, ref int exit, ref int resume, ref int position, ref char character, string value)
    {
        int next = (value == ".357 / 38 Spec" ? 1 : 0) * 13 + 244;
        state = next;
        double result = default(double);
        return result;
    }

    /// <summary>
    /// Starts an operation yielding a nullable ShooterDataModel list, with memberCategory stored in
    /// the machine before it runs.
    /// </summary>
    private static Task<List<ShooterDataModel>?> HandleRefCrossAppDomainMap(ref int state, ref int exit, ref int resume, ref bcr machine, DatabaseEngine? engine, MemberCategories memberCategory)
    {
        machine.qji = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.ShooterDataModel>?>();
        machine.qjj = engine;
        machine.memberCategory = memberCategory;
        machine.qjh = -1;
        machine.qji.Start(ref machine);
        global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.ShooterDataModel>?> result = machine.qji.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts a plain Task operation. Unlike the other starters, it copies no engine and no
    /// arguments into the machine before Start.
    /// </summary>
    private static Task GetProxiedTypeUCOMIEnumMoniker(ref int state, ref int exit, ref int resume, ref blo machine)
    {
        machine.rxa = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder();
        machine.rwz = -1;
        machine.rxa.Start(ref machine);
        global::System.Threading.Tasks.Task result = machine.rxa.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts an int-returning operation keyed by rowGuid, which is copied into the machine
    /// together with the engine.
    /// </summary>
    private static Task<int> RightToLeftOverrideActivationArguments(ref int state, ref int exit, ref int resume, ref bek machine, DatabaseEngine? engine, System.Guid rowGuid)
    {
        machine.qrg = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<int>();
        machine.qrh = engine;
        machine.rowGuid = rowGuid;
        machine.qrf = -1;
        machine.qrg.Start(ref machine);
        global::System.Threading.Tasks.Task<int> result = machine.qrg.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts a plain Task operation for the given userRole.
    /// </summary>
    private static Task EventSourceCreatedEventArgsAddResourceData(ref int state, ref int exit, ref int resume, ref bng machine, DatabaseEngine? engine, UserRoles userRole)
    {
        machine.sfb = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder();
        machine.sfc = engine;
        machine.userRole = userRole;
        machine.sfa = -1;
        machine.sfb.Start(ref machine);
        global::System.Threading.Tasks.Task result = machine.sfb.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Sets state to 343 and returns 0. position, character and value are not read.
    /// </summary>
    private static uint UnknownTokendwLowDateTime(ref int state, ref int exit, ref int resume, ref int position, ref char character, string value)
    {
        state = 343;
        uint result = default(uint);
        return result;
    }

    /// <summary>
    /// Starts a lookup yielding a nullable SytarexCards, keyed by sytarexCardRowGuid.
    /// </summary>
    private static Task<SytarexCards?> RequestOptionalEndOfString(ref int state, ref int exit, ref int resume, ref bfs machine, DatabaseEngine? engine, System.Guid sytarexCardRowGuid)
    {
        machine.qwu = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::PrinoVex.Database.Models.SytarexCards?>();
        machine.qwv = engine;
        machine.sytarexCardRowGuid = sytarexCardRowGuid;
        machine.qwt = -1;
        machine.qwu.Start(ref machine);
        global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.SytarexCards?> result = machine.qwu.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Exception path of the backup step. It records the exception, logs it and clears the result's
    /// path, then jumps to the same resume point that GettergetWrapper uses on success.
    /// </summary>
    private static BackupDbResult ConstructorOnTypeBuilderInstantiationAceFlags(ref int state, ref int exit, ref int resume, Exception exception, ref string dbFileName, ref string dbPath, ref string backupFolder, ref BackupDbResult backupResult, ref string[] files, ref BackupDbResult finalResult, ref DateTime timestamp, ref Exception caughtException, DatabaseEngine? engine)
    {
        Exception caught = exception;
        caughtException = caught;
        // The log entry carries the exception itself but an empty message text.
        global::Microsoft.Extensions.Logging.LoggerExtensions.LogError(engine._Log, caughtException, "");
        // Only the path is cleared here, and Success is not touched. The result is seen by the
        // caller through the backupResult reference, not through the default value this method
        // returns.
        backupResult.BackupDbPath = string.Empty;
        // exit 5 with resume 149 matches the success path, so both outcomes of a backup continue
        // at the same point.
        exit = 5;
        resume = 149;
        BackupDbResult result = default(BackupDbResult);
        return result;
    }

    /// <summary>
    /// Starts an operation returning IsNewerRecordResponse for a weapon handout record. The
    /// fromNetMQ flag is stored alongside the record so the running machine can read both.
    /// </summary>
    private static Task<IsNewerRecordResponse> FromDefaultContextCMSFILEHASHALGORITHMMD(ref int state, ref int exit, ref int resume, ref bky machine, DatabaseEngine? engine, WeaponsHandoutHistory weaponHandoutHistory, bool fromNetMQ)
    {
        machine.rtd = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::PrinoVex.Database.Models.IsNewerRecordResponse>();
        machine.rte = engine;
        machine.weaponHandoutHistory = weaponHandoutHistory;
        machine.fromNetMQ = fromNetMQ;
        machine.rtc = -1;
        machine.rtd.Start(ref machine);
        global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.IsNewerRecordResponse> result = machine.rtd.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts a plain Task operation that carries only the engine.
    /// </summary>
    private static Task CloneRestrictedMemberAccess(ref int state, ref int exit, ref int resume, ref bbq machine, DatabaseEngine? engine)
    {
        machine.qeu = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder();
        machine.qev = engine;
        machine.qet = -1;
        machine.qeu.Start(ref machine);
        global::System.Threading.Tasks.Task result = machine.qeu.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts an operation returning IsNewerRecordResponse for the given IntroduceeRegister model.
    /// </summary>
    private static Task<IsNewerRecordResponse> getTraceLevelgetModuleVersionId(ref int state, ref int exit, ref int resume, ref bkc machine, DatabaseEngine? engine, IntroduceeRegister introduceeRegisterModel)
    {
        machine.rpt = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::PrinoVex.Database.Models.IsNewerRecordResponse>();
        machine.rpu = engine;
        machine.introduceeRegisterModel = introduceeRegisterModel;
        machine.rps = -1;
        machine.rpt.Start(ref machine);
        global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.IsNewerRecordResponse> result = machine.rpt.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts an operation yielding a nullable SalesData list for the given date.
    /// </summary>
    private static Task<List<SalesData>?> InfoRandomizedStringEqualityComparer(ref int state, ref int exit, ref int resume, ref bct machine, DatabaseEngine? engine, DateTime date)
    {
        machine.qjq = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.SalesData>?>();
        machine.qjr = engine;
        machine.date = date;
        machine.qjp = -1;
        machine.qjq.Start(ref machine);
        global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.SalesData>?> result = machine.qjq.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts a plain Task operation with name copied into the machine.
    /// </summary>
    private static Task SerializationEventsCacheCreateInstanceFromAndUnwrap(ref int state, ref int exit, ref int resume, ref blf machine, DatabaseEngine? engine, string name)
    {
        machine.rui = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder();
        machine.ruj = engine;
        machine.name = name;
        machine.ruh = -1;
        machine.rui.Start(ref machine);
        global::System.Threading.Tasks.Task result = machine.rui.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts a lookup yielding a nullable UserTagTypes, keyed by rowGuid.
    /// </summary>
    private static Task<UserTagTypes?> setPercentNegativePatternMayCorruptAppDomain(ref int state, ref int exit, ref int resume, ref bif machine, DatabaseEngine? engine, System.Guid rowGuid)
    {
        machine.rhv = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::PrinoVex.Database.Models.UserTagTypes?>();
        machine.rhw = engine;
        machine.rowGuid = rowGuid;
        machine.rhu = -1;
        machine.rhv.Start(ref machine);
        global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.UserTagTypes?> result = machine.rhv.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Adds handler to the delegate held in engine.pud without a lock. It reads the current
    /// delegate, builds a combined delegate, and lets CompareExchange install it only if the field
    /// still holds what was read.
    /// </summary>
    private static void setOpenUseSalt(ref int state, ref int exit, ref int resume, ref GuestsChangedHandler observed, ref GuestsChangedHandler expected, ref GuestsChangedHandler updated, DatabaseEngine? engine, GuestsChangedHandler handler)
    {
        GuestsChangedHandler current = engine.pud;
        observed = current;
        expected = observed;
        // Delegate.Combine with a null expected returns handler alone, so the first subscription
        // needs no special case.
        updated = (GuestsChangedHandler)global::System.Delegate.Combine(expected, handler);
        // CompareExchange returns the value it actually found. A match with expected means the new
        // delegate was stored, and a mismatch means another thread changed the field first.
        current = global::System.Threading.Interlocked.CompareExchange(ref engine.pud, updated, expected);
        observed = current;
        // On success, (1 + -1) * -1 * -1 = 0, giving state 75. On a lost race, (0 + -1) * -1 * -1
        // = -1, giving state 74. Either way, observed keeps the field's latest value for the step
        // that follows.
        int next = (((object)observed == (object)expected ? 1 : 0) + -1) * -1 * -1 + 75;
        state = next;
    }

    /// <summary>
    /// Sets state to 265 and returns 0, without reading position, character or value.
    /// </summary>
    private static double NilSEPUnk(ref int state, ref int exit, ref int resume, ref int position, ref char character, string value)
    {
        state = 265;
        double result = default(double);
        return result;
    }

    /// <summary>
    /// Starts an operation yielding a nullable BrivevioLog list from the engine alone.
    /// </summary>
    private static Task<List<BrivevioLog>?> TRACEENABLEINFOCommonOemLinks(ref int state, ref int exit, ref int resume, ref bmh machine, DatabaseEngine? engine)
    {
        machine.sba = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.BrivevioLog>?>();
        machine.sbb = engine;
        machine.saz = -1;
        machine.sba.Start(ref machine);
        global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.BrivevioLog>?> result = machine.sba.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts a lookup yielding a nullable ShooterDataModel, keyed by rowGuid.
    /// </summary>
    private static Task<ShooterDataModel?> IPersistFileWaitDelegate(ref int state, ref int exit, ref int resume, ref bgl machine, DatabaseEngine? engine, System.Guid rowGuid)
    {
        machine.qzx = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::PrinoVex.Database.Models.ShooterDataModel?>();
        machine.qzy = engine;
        machine.rowGuid = rowGuid;
        machine.qzw = -1;
        machine.qzx.Start(ref machine);
        global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.ShooterDataModel?> result = machine.qzx.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts an operation yielding a nullable Attendance list.
    /// </summary>
    private static Task<List<PrinoVex.Database.Models.Attendance>?> setProcessorArchitecturegetLocalizationResources(ref int state, ref int exit, ref int resume, ref bcm machine, DatabaseEngine? engine)
    {
        machine.qio = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.Attendance>?>();
        machine.qip = engine;
        machine.qin = -1;
        machine.qio.Start(ref machine);
        global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.Attendance>?> result = machine.qio.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts an operation yielding a nullable CanteenItems. The item and its FromNetMQ flag are
    /// stored in the machine before Start.
    /// </summary>
    private static Task<CanteenItems?> GetZoneAndOriginBinaryTrackInfo(ref int state, ref int exit, ref int resume, ref bnx machine, DatabaseEngine? engine, CanteenItems canteenItems, bool FromNetMQ)
    {
        machine.sjw = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::PrinoVex.Database.Models.CanteenItems?>();
        machine.sjx = engine;
        machine.canteenItems = canteenItems;
        machine.FromNetMQ = FromNetMQ;
        machine.sjv = -1;
        machine.sjw.Start(ref machine);
        global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.CanteenItems?> result = machine.sjw.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts another AttendanceStatusType list operation. It uses a different machine type from
    /// ApplicationActivatorApplicationTrustCollection and stores no other arguments.
    /// </summary>
    private static Task<List<PrinoVex.Database.Models.AttendanceStatusType>?> CheckedForAsyncMetadataSectionManifestHashSize(ref int state, ref int exit, ref int resume, ref bea machine, DatabaseEngine? engine)
    {
        machine.qpr = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.AttendanceStatusType>?>();
        machine.qps = engine;
        machine.qpq = -1;
        machine.qpr.Start(ref machine);
        global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.AttendanceStatusType>?> result = machine.qpr.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts a plain Task operation that carries only the engine.
    /// </summary>
    private static Task ExpirationSoapIdref(ref int state, ref int exit, ref int resume, ref bly machine, DatabaseEngine? engine)
    {
        machine.ryx = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder();
        machine.ryy = engine;
        machine.ryw = -1;
        machine.ryx.Start(ref machine);
        global::System.Threading.Tasks.Task result = machine.ryx.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts a bool-returning operation that carries only the engine.
    /// </summary>
    private static Task<bool> CSharpTokenizerShortBlock(ref int state, ref int exit, ref int resume, ref blv machine, DatabaseEngine? engine)
    {
        machine.ryj = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool>();
        machine.ryk = engine;
        machine.ryi = -1;
        machine.ryj.Start(ref machine);
        global::System.Threading.Tasks.Task<bool> result = machine.ryj.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Same effect as NilSEPUnk: state becomes 265 and the result is 0.
    /// </summary>
    private static double VTHRESULTStringFreezingAttribute(ref int state, ref int exit, ref int resume, ref int position, ref char character, string value)
    {
        state = 265;
        double result = default(double);
        return result;
    }

    /// <summary>
    /// Exception branch for opening a connection that ignores the exception it receives. It nulls
    /// the connection and moves to state 127. Nothing is logged here, and Healthy and ErrorList
    /// keep their values.
    /// </summary>
    private static SQLiteAsyncConnection? MarshalAsAttributeCompatibilityFlag(ref int state, ref int exit, ref int resume, Exception exception, ref SQLiteAsyncConnection connection, ref Exception caughtException, string path, DatabaseEngine? engine)
    {
        // The null-forgiving operator only silences the nullable warning, so connection really
        // becomes null.
        SQLiteAsyncConnection none = null!;
        connection = none;
        state = 127;
        SQLiteAsyncConnection result = default(SQLiteAsyncConnection);
        return result;
    }

    /// <summary>
    /// Adds handler to the delegate held in engine.ptt, using the same read, combine and
    /// CompareExchange sequence as setOpenUseSalt.
    /// </summary>
    private static void getManifestFlagssetMonthNames(ref int state, ref int exit, ref int resume, ref DbIsObsoleteHandler observed, ref DbIsObsoleteHandler expected, ref DbIsObsoleteHandler updated, DatabaseEngine? engine, DbIsObsoleteHandler handler)
    {
        DbIsObsoleteHandler current = engine.ptt;
        observed = current;
        expected = observed;
        updated = (DbIsObsoleteHandler)global::System.Delegate.Combine(expected, handler);
        current = global::System.Threading.Interlocked.CompareExchange(ref engine.ptt, updated, expected);
        observed = current;
        // A successful exchange gives 0 + 15 = 15, and a lost race gives -1 + 15 = 14.
        int next = (((object)observed == (object)expected ? 1 : 0) + -1) * -1 * -1 + 15;
        state = next;
    }

    /// <summary>
    /// Exception branch for opening a connection. It marks the engine unhealthy, logs the exception
    /// and appends its message to ErrorList, then sets exit 4 with resume 129.
    /// </summary>
    private static SQLiteAsyncConnection HashElementTransformMetadataSizeParseFlags(ref int state, ref int exit, ref int resume, Exception exception, ref SQLiteAsyncConnection connection, ref Exception caughtException, string path, DatabaseEngine? engine)
    {
        Exception caught = exception;
        caughtException = caught;
        engine.Healthy = false;
        global::Microsoft.Extensions.Logging.LoggerExtensions.LogError(engine._Log, caughtException, "");
        // The message is appended directly, with no separator added here between successive
        // errors.
        engine.ErrorList += caughtException.Message;
        exit = 4;
        resume = 129;
        SQLiteAsyncConnection result = default(SQLiteAsyncConnection);
        return result;
    }

    /// <summary>
    /// Returns 10.0 and ends the step with exit 0, leaving state unchanged.
    /// </summary>
    private static double getWantsToListenEncodingNLS(ref int state, ref int exit, ref int resume, ref int position, ref char character, string value)
    {
        double result = 10.0;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Same effect as UnknownTokendwLowDateTime: state becomes 343 and the result is 0.
    /// </summary>
    private static uint ConvertPermissionSetGetDeclaredEvent(ref int state, ref int exit, ref int resume, ref int position, ref char character, string value)
    {
        state = 343;
        uint result = default(uint);
        return result;
    }

    /// <summary>
    /// Starts an int-returning operation that carries only the engine.
    /// </summary>
    private static Task<int> CallSiteActivationAttributesBackgroundBlue(ref int state, ref int exit, ref int resume, ref bhv machine, DatabaseEngine? engine)
    {
        machine.rgh = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<int>();
        machine.rgi = engine;
        machine.rgg = -1;
        machine.rgh.Start(ref machine);
        global::System.Threading.Tasks.Task<int> result = machine.rgh.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Reads the first character of value, so a null value or an empty string throws before state
    /// is set. The character is kept in the ref parameter for later steps. For example, '4' gives 1
    /// * 21 + 218 = 239, and any other first character gives 218.
    /// </summary>
    private static double UseUserOverrideWaitTimeout(ref int state, ref int exit, ref int resume, ref int position, ref char character, string value)
    {
        char first = value[0];
        character = first;
        int next = (character == '4' ? 1 : 0) * 21 + 218;
        state = next;
        double result = default(double);
        return result;
    }

    /// <summary>
    /// Starts a bool-returning operation that carries only the engine.
    /// </summary>
    private static Task<bool> TimeSpanArrayGetStringAndRelease(ref int state, ref int exit, ref int resume, ref bqf machine, DatabaseEngine? engine)
    {
        machine.szp = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool>();
        machine.szq = engine;
        machine.szo = -1;
        machine.szp.Start(ref machine);
        global::System.Threading.Tasks.Task<bool> result = machine.szp.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts an operation returning IsNewerRecordResponse for the given ShooterDataModel.
    /// </summary>
    private static Task<IsNewerRecordResponse> DecimalConstantAttributeICustomQueryInterface(ref int state, ref int exit, ref int resume, ref bkb machine, DatabaseEngine? engine, ShooterDataModel shooterDataModel)
    {
        machine.rpp = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::PrinoVex.Database.Models.IsNewerRecordResponse>();
        machine.rpq = engine;
        machine.shooterDataModel = shooterDataModel;
        machine.rpo = -1;
        machine.rpp.Start(ref machine);
        global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.IsNewerRecordResponse> result = machine.rpp.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts an operation returning IsNewerRecordResponse for a weapon, with its fromNetMQ flag
    /// stored alongside it.
    /// </summary>
    private static Task<IsNewerRecordResponse> MetadataEnumResultStreamingContext(ref int state, ref int exit, ref int resume, ref bkx machine, DatabaseEngine? engine, Weapons weapon, bool fromNetMQ)
    {
        machine.rsz = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::PrinoVex.Database.Models.IsNewerRecordResponse>();
        machine.rta = engine;
        machine.weapon = weapon;
        machine.fromNetMQ = fromNetMQ;
        machine.rsy = -1;
        machine.rsz.Start(ref machine);
        global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.IsNewerRecordResponse> result = machine.rsz.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts an operation yielding a nullable TimedEvents for the given timedEvent.
    /// </summary>
    private static Task<TimedEvents?> getVisualizerObjectSourceTypeNameIndexerGetDelegate(ref int state, ref int exit, ref int resume, ref boi machine, DatabaseEngine? engine, TimedEvents timedEvent)
    {
        machine.smk = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::PrinoVex.Database.Models.TimedEvents?>();
        machine.sml = engine;
        machine.timedEvent = timedEvent;
        machine.smj = -1;
        machine.smk.Start(ref machine);
        global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.TimedEvents?> result = machine.smk.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Compares only MaintenanceVersion between the two versions; current is passed by ref but is
    /// not changed. Equal values give (1 + -1) * -1 * 1 + 160 = 160, and different values give (0 +
    /// -1) * -1 * 1 + 160 = 161. The returned bool is always false, so the result lies only in
    /// state.
    /// </summary>
    private static bool ForegroundGreenBatchSid(ref int state, ref int exit, ref int resume, ref DatabaseVersion current, DatabaseEngine? engine, DatabaseVersion required)
    {
        int next = ((required.MaintenanceVersion == current.MaintenanceVersion ? 1 : 0) + -1) * -1 * 1 + 160;
        state = next;
        bool result = default(bool);
        return result;
    }

    /// <summary>
    /// Starts an operation yielding a nullable AmmunitionCategories list.
    /// </summary>
    private static Task<List<PrinoVex.Database.Models.AmmunitionCategories>?> ObjectUserThreadPoolWorkQueue(ref int state, ref int exit, ref int resume, ref bcy machine, DatabaseEngine? engine)
    {
        machine.qkk = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.AmmunitionCategories>?>();
        machine.qkl = engine;
        machine.qkj = -1;
        machine.qkk.Start(ref machine);
        global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.AmmunitionCategories>?> result = machine.qkk.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts an operation yielding a nullable ShooterDataModel list from the engine alone.
    /// </summary>
    private static Task<List<ShooterDataModel>?> RegisteredWaitHandlegetTags(ref int state, ref int exit, ref int resume, ref bfg machine, DatabaseEngine? engine)
    {
        machine.quv = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.ShooterDataModel>?>();
        machine.quw = engine;
        machine.quu = -1;
        machine.quv.Start(ref machine);
        global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.ShooterDataModel>?> result = machine.quv.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Removes handler from the delegate held in engine.pug, using the same lock-free exchange as
    /// the add helpers.
    /// </summary>
    private static void getIsJITOptimizerDisabledPublisherMembershipCondition(ref int state, ref int exit, ref int resume, ref OnSettingsChangedHandler observed, ref OnSettingsChangedHandler expected, ref OnSettingsChangedHandler updated, DatabaseEngine? engine, OnSettingsChangedHandler handler)
    {
        OnSettingsChangedHandler current = engine.pug;
        observed = current;
        expected = observed;
        // Delegate.Remove drops the last occurrence of handler's invocation list. If handler is
        // absent, it returns expected unchanged, so the exchange still counts as a success.
        updated = (OnSettingsChangedHandler)global::System.Delegate.Remove(expected, handler);
        current = global::System.Threading.Interlocked.CompareExchange(ref engine.pug, updated, expected);
        observed = current;
        // A successful exchange gives state 96, and a lost race gives 95.
        int next = (((object)observed == (object)expected ? 1 : 0) + -1) * -1 * -1 + 96;
        state = next;
    }
    
    /// <summary>
    /// Ends the step with exit 0. All three delegate references and handler are left untouched.
    /// </summary>
    private static void ModifiersNextDouble(ref int state, ref int exit, ref int resume, ref StatusMessageChangedHandler observed, ref StatusMessageChangedHandler expected, ref StatusMessageChangedHandler updated, DatabaseEngine? engine, StatusMessageChangedHandler handler)
    {
        exit = 0;
    }

    /// <summary>
    /// Exception branch for the awaited connection setup. It marks the engine unhealthy, logs the
    /// exception and appends its message to ErrorList, then sets exit 4 with resume 109. awaiter,
    /// innerConnection and innerException are not changed here.
    /// </summary>
    private static SQLiteAsyncConnection SecurityEnabledMoveNext(ref int state, ref int exit, ref int resume, Exception exception, ref SQLiteAsyncConnection connection, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> awaiter, ref Exception caughtException, ref SQLiteAsyncConnection innerConnection, ref Exception innerException, DatabaseEngine? engine)
    {
        Exception caught = exception;
        caughtException = caught;
        engine.Healthy = false;
        global::Microsoft.Extensions.Logging.LoggerExtensions.LogError(engine._Log, caughtException, "");
        engine.ErrorList += caughtException.Message;
        exit = 4;
        resume = 109;
        SQLiteAsyncConnection result = default(SQLiteAsyncConnection);
        return result;
    }

    /// <summary>
    /// Starts another operation yielding a nullable ShooterDataModel list that carries only the
    /// engine.
    /// </summary>
    private static Task<List<ShooterDataModel>?> SortGetRawCertData(ref int state, ref int exit, ref int resume, ref bcq machine, DatabaseEngine? engine)
    {
        machine.qje = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.ShooterDataModel>?>();
        machine.qjf = engine;
        machine.qjd = -1;
        machine.qje.Start(ref machine);
        global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.ShooterDataModel>?> result = machine.qje.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Starts a bool-returning operation that carries only the engine.
    /// </summary>
    private static Task<bool> StartOffsetEXCEPINFO(ref int state, ref int exit, ref int resume, ref blu machine, DatabaseEngine? engine)
    {
        machine.ryf = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool>();
        machine.ryg = engine;
        machine.rye = -1;
        machine.ryf.Start(ref machine);
        global::System.Threading.Tasks.Task<bool> result = machine.ryf.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Returns 50 as a uint and ends the step with exit 0. state is not changed.
    /// </summary>
    private static uint KeyValuePairTypeInfoCreateInstance(ref int state, ref int exit, ref int resume, ref int position, ref char character, string value)
    {
        int next = 50;
        exit = 0;
        return (uint)next;
    }

    /// <summary>
    /// Starts an int-returning operation with key copied into the machine.
    /// </summary>
    private static Task<int> DynamicPartitionerForIListStringType(ref int state, ref int exit, ref int resume, ref bby machine, DatabaseEngine? engine, string key)
    {
        machine.qgj = new global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<int>();
        machine.qgk = engine;
        machine.key = key;
        machine.qgi = -1;
        machine.qgj.Start(ref machine);
        global::System.Threading.Tasks.Task<int> result = machine.qgj.Task;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Success path of the backup step. It names the zip after the database file plus a timestamp
    /// inside backupFolder, zips files into it and marks the result successful.
    /// </summary>
    private static BackupDbResult GettergetWrapper(ref int state, ref int exit, ref int resume, Exception exception, ref string dbFileName, ref string dbPath, ref string backupFolder, ref BackupDbResult backupResult, ref string[] files, ref BackupDbResult finalResult, ref DateTime timestamp, ref Exception caughtException, DatabaseEngine? engine)
    {
        // DateTime.Now is local time, so the stamp follows the machine's clock and time zone.
        timestamp = DateTime.Now;
        // Every ".db3" in the name is replaced by an underscore, a 17-digit stamp and ".zip". For
        // example, "app.db3" becomes "app_" followed by the stamp and then ".zip". A name without
        // ".db3" is left as it is.
        backupResult.BackupDbPath = global::System.IO.Path.Combine(backupFolder, dbFileName.Replace(".db3", "_" + timestamp.ToString("yyyyMMddHHmmssfff") + ".zip"));
        FileHelper.QuickZip(files, backupResult.BackupDbPath);
        // Success is set only after QuickZip has returned without throwing.
        backupResult.Success = true;
        // exit 5 with resume 149 is the same pair the backup exception path sets.
        exit = 5;
        resume = 149;
        BackupDbResult result = default(BackupDbResult);
        return result;
    }
}
