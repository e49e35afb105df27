/*
 * Static step helpers of DatabaseEngine that take the engine and their arguments and report
 * progress mostly through the ref integers a, b and c rather than through return values. One group
 * packs the engine and call arguments into a struct and starts it with an AsyncTaskMethodBuilder,
 * returning the builder's Task. Another group attaches or detaches event delegates on the engine's
 * fields with one lock-free Interlocked.CompareExchange step and records in a whether the swap
 * took. The rest prepare a backup, open a keyed SQLiteAsyncConnection after calling BackupDb,
 * release the write semaphore after a send, detach handlers on disposal, or compare a string or
 * character and encode the outcome in a.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Models;
using PrinoVex.Database.Options;
using PrinoVex.Enums;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Views;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using SQLite;

namespace PrinoVex.Database
{
	public partial class DatabaseEngine : IDisposable
	{
		/// <summary>
		/// Starts bix with the engine and rowGuid and returns its Task&lt;int&gt;. The builder is
		/// created and stored before Start so the struct has somewhere to put its result. The Task
		/// is read only after Start, because the struct may already have finished synchronously. b
		/// is set to 0 once the task is captured, and a and c are left untouched.
		/// </summary>
		private static Task<int> getOutArgsfromInclusive(ref int a, ref int b, ref int c, ref DatabaseEngine.bix d, DatabaseEngine e, Guid f)
		{
			d.rkr = AsyncTaskMethodBuilder<int>.Create();
			d.rks = e;
			d.rowGuid = f;
			// AsyncTaskMethodBuilder.Start runs the struct's MoveNext on the calling thread until
			// it first suspends, so this field and the arguments above must be set beforehand.
			d.rkq = -1;
			d.rkr.Start<DatabaseEngine.bix>(ref d);
			Task<int> task = d.rkr.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Ignores its inputs: a becomes 265 and the returned double is 0.0, exactly as in
		/// SecurityDocumentElementIsEquivalentTo and IsByRefLikeAttributeaddEventWritten.
		/// </summary>
		private static double GetTypeLibGuidTokenImpersonation(ref int a, ref int b, ref int c, ref int d, ref char e, string f)
		{
			a = 265;
			double num = default;
			return num;
		}

		/// <summary>
		/// Hands back the connection held in e unchanged and sets b to 0. The parameters d, f, g
		/// and i are not read.
		/// </summary>
		private static SQLiteAsyncConnection getNamespaceNameIEnumSTOREDEPLOYMENTMETADATAPROPERTY(ref int a, ref int b, ref int c, Exception d, ref SQLiteAsyncConnection e, ref Exception f, string g, DatabaseEngine i)
		{
			SQLiteAsyncConnection connection = e;
			b = 0;
			return connection;
		}

		/// <summary>
		/// Starts boo with the engine, the wallet and the FromNetMQ flag and returns its
		/// Task&lt;Wallet&gt;. b is cleared to 0 after the task is captured.
		/// </summary>
		private static Task<Wallet> IIDIEnumSTOREASSEMBLYFILEGetArgName(ref int a, ref int b, ref int c, ref DatabaseEngine.boo d, DatabaseEngine e, Wallet f, bool g)
		{
			d.snt = AsyncTaskMethodBuilder<Wallet>.Create();
			d.snu = e;
			d.wallet = f;
			d.FromNetMQ = g;
			d.sns = -1;
			d.snt.Start<DatabaseEngine.boo>(ref d);
			Task<Wallet> task = d.snt.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Uses the non-generic AsyncTaskMethodBuilder, so bmt carries the userTag but its Task
		/// produces no value.
		/// </summary>
		private static Task getHasFlushedFinalBlockTypedByRef(ref int a, ref int b, ref int c, ref DatabaseEngine.bmt d, DatabaseEngine e, UserTags f)
		{
			d.sda = AsyncTaskMethodBuilder.Create();
			d.sdb = e;
			d.userTag = f;
			d.scz = -1;
			d.sda.Start<DatabaseEngine.bmt>(ref d);
			Task task = d.sda.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// a becomes 260 (1*14+246) when f equals the literal and 246 otherwise. String == is
		/// ordinal and case-sensitive, so a single differing space or comma gives 246. The returned
		/// double is 0.0.
		/// </summary>
		private static double TokenElevationTypeIsPathRooted(ref int a, ref int b, ref int c, ref int d, ref char e, string f)
		{
			int num = ((f == "7,62x51 mm NATO") ? 1 : 0) * 14 + 246;
			a = num;
			double num2 = default;
			return num2;
		}

		/// <summary>
		/// Starts blc with salesDataHistory and fromNetMQ and returns its
		/// Task&lt;IsNewerRecordResponse&gt;, then sets b to 0.
		/// </summary>
		private static Task<IsNewerRecordResponse> SetServerIdentityAccountDomainAdminsSid(ref int a, ref int b, ref int c, ref DatabaseEngine.blc d, DatabaseEngine e, SalesDataHistory f, bool g)
		{
			d.rtt = AsyncTaskMethodBuilder<IsNewerRecordResponse>.Create();
			d.rtu = e;
			d.salesDataHistory = f;
			d.fromNetMQ = g;
			d.rts = -1;
			d.rtt.Start<DatabaseEngine.blc>(ref d);
			Task<IsNewerRecordResponse> task = d.rtt.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Copies e into g and sets b to 5 and c to 150. The backup result reaches the caller
		/// through g, while the returned BackupDbResult is just the type's default.
		/// </summary>
		private static BackupDbResult NoPromptCMSASSEMBLYDEPLOYMENTFLAG(ref int a, ref int b, ref int c, Exception d, ref string argX, ref string backupFilePath, ref string backupDir, ref BackupDbResult e, ref string[] f, ref BackupDbResult g, ref DateTime h, ref Exception i, DatabaseEngine thisRef)
		{
			BackupDbResult backupDbResult = e;
			g = backupDbResult;
			b = 5;
			c = 150;
			BackupDbResult result = default;
			return result;
		}

		/// <summary>
		/// Starts bcb with the engine and rowGuid and returns the Task&lt;bool&gt; it completes,
		/// then sets b to 0.
		/// </summary>
		private static Task<bool> OriginalExceptiongetReturnValue(ref int a, ref int b, ref int c, ref DatabaseEngine.bcb d, DatabaseEngine e, Guid f)
		{
			d.qgv = AsyncTaskMethodBuilder<bool>.Create();
			d.qgw = e;
			d.rowGuid = f;
			d.qgu = -1;
			d.qgv.Start<DatabaseEngine.bcb>(ref d);
			Task<bool> task = d.qgv.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Starts bkv with sytarexCard and fromNetMQ and returns its
		/// Task&lt;IsNewerRecordResponse&gt;, then sets b to 0.
		/// </summary>
		private static Task<IsNewerRecordResponse> WIgetIsCompliant(ref int a, ref int b, ref int c, ref DatabaseEngine.bkv d, DatabaseEngine e, SytarexCards f, bool g)
		{
			d.rsr = AsyncTaskMethodBuilder<IsNewerRecordResponse>.Create();
			d.rss = e;
			d.sytarexCard = f;
			d.fromNetMQ = g;
			d.rsq = -1;
			d.rsr.Start<DatabaseEngine.bkv>(ref d);
			Task<IsNewerRecordResponse> task = d.rsr.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Opens the connection in a fixed order: fetch the key, back up the existing file, then
		/// create the SQLiteAsyncConnection for path g. The key is obtained by blocking on .Result,
		/// so this call holds its thread until GetDatabaseKey finishes and rethrows any failure
		/// wrapped in an AggregateException.
		/// </summary>
		private static SQLiteAsyncConnection ExplicitgetSecurityIdentifier(ref int a, ref int b, ref int c, Exception d, ref SQLiteAsyncConnection e, ref Exception f, string g, DatabaseEngine i)
		{
			var databaseKey = BrivevioCrypto.GetDatabaseKey().Result;
			// The flags allow creating a missing file, read-write access and a shared cache. The
			// remaining arguments store DateTime as ticks, pass the key, leave the pre-key,
			// post-key and VFS hooks null, set the text DateTime format and store TimeSpan as
			// ticks.
			SQLiteConnectionString sqliteConnectionString = new SQLiteConnectionString(g, SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.SharedCache, true, databaseKey, null, null, null, "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff", true);
			// BackupDb runs before this connection object exists, so the copy reflects the file
			// before this connection could write to it.
			i.BackupDb();
			SQLiteAsyncConnection sqliteAsyncConnection = new SQLiteAsyncConnection(sqliteConnectionString);
			// The new connection reaches the caller only through e. The method itself returns
			// null, and b and c are set to 4 and 129.
			e = sqliteAsyncConnection;
			b = 4;
			c = 129;
			SQLiteAsyncConnection connection = default;
			return connection;
		}

		/// <summary>
		/// Detaches the engine's event handlers first, then tells the runtime to skip finalization
		/// of d, so any finalizer the type defines will not run for this instance.
		/// </summary>
		private static void metwSessionIdOtherSymbol(ref int a, ref int b, ref int c, DatabaseEngine d)
		{
			d.UnRegisterEventHandlers();
			GC.SuppressFinalize(d);
			b = 0;
		}

		/// <summary>
		/// Starts bbm with memberData and returns its Task&lt;bool&gt;, then sets b to 0.
		/// </summary>
		private static Task<bool> IBindCtxTokenType(ref int a, ref int b, ref int c, ref DatabaseEngine.bbm d, DatabaseEngine e, MemberData f)
		{
			d.qds = AsyncTaskMethodBuilder<bool>.Create();
			d.qdt = e;
			d.memberData = f;
			d.qdr = -1;
			d.qds.Start<DatabaseEngine.bbm>(ref d);
			Task<bool> task = d.qds.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Only sets b to 0. None of the handler references or the engine passed in are read or
		/// changed.
		/// </summary>
		private static void EnumNameDomainIsolationByRoamingUser(ref int a, ref int b, ref int c, ref DatabaseEngine.StartCompleted attendanceChangedHandler, ref DatabaseEngine.StartCompleted oldHandler, ref DatabaseEngine.StartCompleted newHandler, DatabaseEngine thisRef, DatabaseEngine.StartCompleted handler)
		{
			b = 0;
		}

		/// <summary>
		/// Starts bdo with rowGuid and returns its Task&lt;AmmunitionStock_SOD&gt;, then sets b to
		/// 0.
		/// </summary>
		private static Task<AmmunitionStock_SOD> PushiIsNullToken(ref int a, ref int b, ref int c, ref DatabaseEngine.bdo d, DatabaseEngine e, Guid f)
		{
			d.qno = AsyncTaskMethodBuilder<AmmunitionStock_SOD>.Create();
			d.qnp = e;
			d.rowGuid = f;
			d.qnn = -1;
			d.qno.Start<DatabaseEngine.bdo>(ref d);
			Task<AmmunitionStock_SOD> task = d.qno.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Starts bkt with sytarexType and fromNetMQ and returns its
		/// Task&lt;IsNewerRecordResponse&gt;, then sets b to 0.
		/// </summary>
		private static Task<IsNewerRecordResponse> IMonikerSecurityPermissionAttribute(ref int a, ref int b, ref int c, ref DatabaseEngine.bkt d, DatabaseEngine e, SytarexTypes f, bool g)
		{
			d.rsj = AsyncTaskMethodBuilder<IsNewerRecordResponse>.Create();
			d.rsk = e;
			d.sytarexType = f;
			d.fromNetMQ = g;
			d.rsi = -1;
			d.rsj.Start<DatabaseEngine.bkt>(ref d);
			Task<IsNewerRecordResponse> task = d.rsj.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Starts bnu with attendanceStatusType and FromNetMQ and returns its
		/// Task&lt;AttendanceStatusType&gt;, then sets b to 0.
		/// </summary>
		private static Task<AttendanceStatusType> getContextIDHostSecurityManager(ref int a, ref int b, ref int c, ref DatabaseEngine.bnu d, DatabaseEngine e, AttendanceStatusType f, bool g)
		{
			d.sje = AsyncTaskMethodBuilder<AttendanceStatusType>.Create();
			d.sjf = e;
			d.attendanceStatusType = f;
			d.FromNetMQ = g;
			d.sjd = -1;
			d.sje.Start<DatabaseEngine.bnu>(ref d);
			Task<AttendanceStatusType> task = d.sje.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Starts boe with salesData and FromNetMQ and returns its Task&lt;SalesData&gt;, then sets
		/// b to 0.
		/// </summary>
		private static Task<SalesData> GetTypedObjectForIUnknowngetPrimaryIdentitySelector(ref int a, ref int b, ref int c, ref DatabaseEngine.boe d, DatabaseEngine e, SalesData f, bool g)
		{
			d.sln = AsyncTaskMethodBuilder<SalesData>.Create();
			d.slo = e;
			d.salesData = f;
			d.FromNetMQ = g;
			d.slm = -1;
			d.sln.Start<DatabaseEngine.boe>(ref d);
			Task<SalesData> task = d.sln.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Ends a send. The write semaphore is released before App.Engine.DatabaseSendCompleted
		/// runs, so anything triggered by that notification can acquire the semaphore without
		/// waiting on this holder.
		/// </summary>
		private static void GetConstructorsUserName(ref int a, ref int b, ref int c, DatabaseEngine d, string e)
		{
			d._DbWriteSemaphore.Release();
			App.Engine.DatabaseSendCompleted();
			int num;
			if (d._Log.IsEnabled(LogLevel.Information))
			{
				num = 0;
			}
			else
			{
				num = 1;
			}
			// a becomes 473 when Information logging is enabled and 474 when it is not.
			int num2 = num * 1 + 473;
			a = num2;
		}

		/// <summary>
		/// Starts bhh with rowGuid and returns its Task&lt;ShooterDataModel&gt;, then sets b to 0.
		/// </summary>
		private static Task<ShooterDataModel> getFullyQualifiedNameGetReference(ref int a, ref int b, ref int c, ref DatabaseEngine.bhh d, DatabaseEngine e, Guid f)
		{
			d.rdr = AsyncTaskMethodBuilder<ShooterDataModel>.Create();
			d.rds = e;
			d.rowGuid = f;
			d.rdq = -1;
			d.rdr.Start<DatabaseEngine.bhh>(ref d);
			Task<ShooterDataModel> task = d.rdr.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// One pass of a lock-free removal of handler3 from the delegate field ptz. It starts from
		/// handler2 instead of reading the field, so handler2 must already hold the field's current
		/// value. After a failed exchange, CompareExchange has stored that current value back into
		/// handler2.
		/// </summary>
		private static void DestroyStructuregetNoAsyncCurrentCulture(ref int a, ref int b, ref int c, ref DatabaseEngine.CanteenItemsChanged handler2, ref DatabaseEngine.CanteenItemsChanged handler, ref DatabaseEngine.CanteenItemsChanged obj, DatabaseEngine thisRef, DatabaseEngine.CanteenItemsChanged handler3)
		{
			DatabaseEngine.CanteenItemsChanged canteenItemsChanged = handler2;
			handler = canteenItemsChanged;
			// Delegate.Remove returns a new delegate and leaves handler unchanged, so handler can
			// still serve as the comparand. The result is null when handler3 was the only entry,
			// and the same delegate when handler3 is absent.
			DatabaseEngine.CanteenItemsChanged value = (DatabaseEngine.CanteenItemsChanged)Delegate.Remove(handler, handler3);
			obj = value;
			// Writes obj only if ptz still equals handler. The returned value is whatever ptz held
			// at that moment.
			DatabaseEngine.CanteenItemsChanged canteenItemsChanged2 = Interlocked.CompareExchange<DatabaseEngine.CanteenItemsChanged>(ref thisRef.ptz, obj, handler);
			handler2 = canteenItemsChanged2;
			// (x - 1) * -1 * -1 reduces to x - 1, so a is 54 when the exchange succeeded (x = 1)
			// and 53 when another thread changed ptz in between (x = 0).
			int num = ((ReferenceEquals(handler2, handler) ? 1 : 0) + -1) * -1 * -1 + 54;
			a = num;
		}

		/// <summary>
		/// Same removal pass for ptv, but it reads the field itself first, so it needs no prior
		/// value in handler2. a ends as 30 on a successful swap and 29 when ptv changed
		/// concurrently.
		/// </summary>
		private static void AlgorithmIDTextInfo(ref int a, ref int b, ref int c, ref DatabaseEngine.WeaponsChanged handler2, ref DatabaseEngine.WeaponsChanged handler, ref DatabaseEngine.WeaponsChanged obj, DatabaseEngine thisRef, DatabaseEngine.WeaponsChanged handler3)
		{
			DatabaseEngine.WeaponsChanged weaponsChanged = thisRef.ptv;
			handler2 = weaponsChanged;
			DatabaseEngine.WeaponsChanged current = handler2;
			handler = current;
			DatabaseEngine.WeaponsChanged value = (DatabaseEngine.WeaponsChanged)Delegate.Remove(handler, handler3);
			obj = value;
			weaponsChanged = Interlocked.CompareExchange<DatabaseEngine.WeaponsChanged>(ref thisRef.ptv, obj, handler);
			handler2 = weaponsChanged;
			int num = ((ReferenceEquals(handler2, handler) ? 1 : 0) + -1) * -1 * -1 + 30;
			a = num;
		}

		/// <summary>
		/// Starts boj with userRole and FromNetMQ and returns its Task&lt;UserRoles&gt;, then sets
		/// b to 0.
		/// </summary>
		private static Task<UserRoles> RegistryKeyMAXPARAMS(ref int a, ref int b, ref int c, ref DatabaseEngine.boj d, DatabaseEngine e, UserRoles f, bool g)
		{
			d.smp = AsyncTaskMethodBuilder<UserRoles>.Create();
			d.smq = e;
			d.userRole = f;
			d.FromNetMQ = g;
			d.smo = -1;
			d.smp.Start<DatabaseEngine.boj>(ref d);
			Task<UserRoles> task = d.smp.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// a becomes 237 (1*22+215) when argX is '3' and 215 otherwise. cliMode is not read, and
		/// the returned double is 0.0.
		/// </summary>
		private static double DefineDynamicAssemblyPermitOnly(ref int a, ref int b, ref int c, ref int d, ref char argX, string cliMode)
		{
			int num = ((argX == '3') ? 1 : 0) * 22 + 215;
			a = num;
			double num2 = default;
			return num2;
		}

		/// <summary>
		/// Starts bbx with memberRowGuid and returns its Task&lt;bool&gt;, then sets b to 0.
		/// </summary>
		private static Task<bool> getIsClosedReceive(ref int a, ref int b, ref int c, ref DatabaseEngine.bbx d, DatabaseEngine e, Guid f)
		{
			d.qgb = AsyncTaskMethodBuilder<bool>.Create();
			d.qgc = e;
			d.memberRowGuid = f;
			d.qga = -1;
			d.qgb.Start<DatabaseEngine.bbx>(ref d);
			Task<bool> task = d.qgb.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Starts bqc with only the engine and returns its Task&lt;bool&gt;, then sets b to 0.
		/// </summary>
		private static Task<bool> getCancelMessageDictionary(ref int a, ref int b, ref int c, ref DatabaseEngine.bqc d, DatabaseEngine e)
		{
			d.syd = AsyncTaskMethodBuilder<bool>.Create();
			d.sye = e;
			d.syc = -1;
			d.syd.Start<DatabaseEngine.bqc>(ref d);
			Task<bool> task = d.syd.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Attaches handler3 to ptt with Delegate.Combine, the adding counterpart of the removal
		/// passes here. Combine with a null handler yields handler3 itself, so the first subscriber
		/// needs no special case. Like the removals, it starts from the value already in handler2.
		/// </summary>
		private static void LogicalSetDataRemovePermission(ref int a, ref int b, ref int c, ref DatabaseEngine.DbIsObsoleteHandler handler2, ref DatabaseEngine.DbIsObsoleteHandler handler, ref DatabaseEngine.DbIsObsoleteHandler obj, DatabaseEngine thisRef, DatabaseEngine.DbIsObsoleteHandler handler3)
		{
			DatabaseEngine.DbIsObsoleteHandler dbIsObsoleteHandler = handler2;
			handler = dbIsObsoleteHandler;
			DatabaseEngine.DbIsObsoleteHandler value = (DatabaseEngine.DbIsObsoleteHandler)Delegate.Combine(handler, handler3);
			obj = value;
			DatabaseEngine.DbIsObsoleteHandler dbIsObsoleteHandler2 = Interlocked.CompareExchange<DatabaseEngine.DbIsObsoleteHandler>(ref thisRef.ptt, obj, handler);
			handler2 = dbIsObsoleteHandler2;
			// a is 15 when ptt still held handler and took obj, and 14 when it had changed.
			int num = ((ReferenceEquals(handler2, handler) ? 1 : 0) + -1) * -1 * -1 + 15;
			a = num;
		}

		/// <summary>
		/// Starts bhp with rowGuid and returns its Task&lt;int&gt;, then sets b to 0.
		/// </summary>
		private static Task<int> setTwoDigitYearMaxParallelFor(ref int a, ref int b, ref int c, ref DatabaseEngine.bhp d, DatabaseEngine e, Guid f)
		{
			d.rfi = AsyncTaskMethodBuilder<int>.Create();
			d.rfj = e;
			d.rowGuid = f;
			d.rfh = -1;
			d.rfi.Start<DatabaseEngine.bhp>(ref d);
			Task<int> task = d.rfi.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Starts bhe with only the engine and returns its Task&lt;List&lt;Setting&gt;&gt;, then
		/// sets b to 0.
		/// </summary>
		private static Task<List<Setting>> CountedMbcsXmlAllocationExceeded(ref int a, ref int b, ref int c, ref DatabaseEngine.bhe d, DatabaseEngine e)
		{
			d.rda = AsyncTaskMethodBuilder<List<Setting>>.Create();
			d.rdb = e;
			d.rcz = -1;
			d.rda.Start<DatabaseEngine.bhe>(ref d);
			Task<List<Setting>> task = d.rda.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Starts bdd with rowGuid and returns its Task&lt;int&gt;, then sets b to 0.
		/// </summary>
		private static Task<int> VersionStringComponentGuaranteesAttribute(ref int a, ref int b, ref int c, ref DatabaseEngine.bdd d, DatabaseEngine e, Guid f)
		{
			d.qle = AsyncTaskMethodBuilder<int>.Create();
			d.qlf = e;
			d.rowGuid = f;
			d.qld = -1;
			d.qle.Start<DatabaseEngine.bdd>(ref d);
			Task<int> task = d.qle.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Removal pass for pud that starts from the value already in handler2. a is 78 on a
		/// successful swap and 77 when pud changed in between.
		/// </summary>
		private static void LongListReleaseTLibAttr(ref int a, ref int b, ref int c, ref DatabaseEngine.GuestsChangedHandler handler2, ref DatabaseEngine.GuestsChangedHandler handler, ref DatabaseEngine.GuestsChangedHandler obj, DatabaseEngine thisRef, DatabaseEngine.GuestsChangedHandler handler3)
		{
			DatabaseEngine.GuestsChangedHandler guestsChangedHandler = handler2;
			handler = guestsChangedHandler;
			DatabaseEngine.GuestsChangedHandler value = (DatabaseEngine.GuestsChangedHandler)Delegate.Remove(handler, handler3);
			obj = value;
			DatabaseEngine.GuestsChangedHandler guestsChangedHandler2 = Interlocked.CompareExchange<DatabaseEngine.GuestsChangedHandler>(ref thisRef.pud, obj, handler);
			handler2 = guestsChangedHandler2;
			int num = ((ReferenceEquals(handler2, handler) ? 1 : 0) + -1) * -1 * -1 + 78;
			a = num;
		}

		/// <summary>
		/// Starts bpv with only the engine and returns its Task&lt;bool&gt;, then sets b to 0.
		/// </summary>
		private static Task<bool> DeleteSubKeyTreeNativeRVA(ref int a, ref int b, ref int c, ref DatabaseEngine.bpv d, DatabaseEngine e)
		{
			d.svv = AsyncTaskMethodBuilder<bool>.Create();
			d.svw = e;
			d.svu = -1;
			d.svv.Start<DatabaseEngine.bpv>(ref d);
			Task<bool> task = d.svv.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Starts big with the filter options and returns its Task&lt;List&lt;UserTagTypes&gt;&gt;,
		/// then sets b to 0.
		/// </summary>
		private static Task<List<UserTagTypes>> TimeSpanStandardStylesLdelemI(ref int a, ref int b, ref int c, ref DatabaseEngine.big d, DatabaseEngine e, UserTagTypesFilterOptions f)
		{
			d.rhz = AsyncTaskMethodBuilder<List<UserTagTypes>>.Create();
			d.ria = e;
			d.userTagTypesFilterOptions = f;
			d.rhy = -1;
			d.rhz.Start<DatabaseEngine.big>(ref d);
			Task<List<UserTagTypes>> task = d.rhz.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Sets a to 265 regardless of argX and cliMode and returns 0.0.
		/// </summary>
		private static double SecurityDocumentElementIsEquivalentTo(ref int a, ref int b, ref int c, ref int d, ref char argX, string cliMode)
		{
			a = 265;
			double num = default;
			return num;
		}

		/// <summary>
		/// Starts blw with only the engine and returns its Task&lt;bool&gt;, then sets b to 0.
		/// </summary>
		private static Task<bool> GreaterThangetCallSiteActivationAttributes(ref int a, ref int b, ref int c, ref DatabaseEngine.blw d, DatabaseEngine e)
		{
			d.ryn = AsyncTaskMethodBuilder<bool>.Create();
			d.ryo = e;
			d.rym = -1;
			d.ryn.Start<DatabaseEngine.blw>(ref d);
			Task<bool> task = d.ryn.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// a becomes 313 (1*19+294) when argX is '8' and 294 otherwise. The returned uint is 0.
		/// </summary>
		private static uint ResourceManagerStreamNotFoundsetCreationTime(ref int a, ref int b, ref int c, ref int d, ref char argX, string cliMode)
		{
			int num = ((argX == '8') ? 1 : 0) * 19 + 294;
			a = num;
			uint num2 = default;
			return num2;
		}

		/// <summary>
		/// Copies the first character of e into d, so e must be non-null and non-empty; an empty
		/// string throws IndexOutOfRangeException. a becomes 247 (1*26+221) when that character is
		/// '.' and 221 otherwise.
		/// </summary>
		private static double GetOutArgOriginalIssuerEqualsIssuer(ref int a, ref int b, ref int c, ref int argX, ref char d, string e)
		{
			char c2 = e[0];
			d = c2;
			int num = ((d == '.') ? 1 : 0) * 26 + 221;
			a = num;
			double num2 = default;
			return num2;
		}

		/// <summary>
		/// Prepares a backup in three steps: it records the database path as a one-element array in
		/// f, purges older backups in backupDir, and clears reason.BackupDbPath.
		/// </summary>
		private static BackupDbResult FormatLiteralsOptimized(ref int a, ref int b, ref int c, Exception dbException, ref string argX, ref string backupFilePath, ref string backupDir, ref BackupDbResult reason, ref string[] f, ref BackupDbResult g, ref DateTime h, ref Exception i, DatabaseEngine thisRef)
		{
			string[] array = new string[]
			{
				thisRef._DatabaseConnectionString.DatabasePath
			};
			f = array;
			thisRef.PurgeOldBackups(backupDir);
			reason.BackupDbPath = string.Empty;
			// a is 147 when a file exists at DatabasePath and 146 when it does not. The purge has
			// already run in both cases.
			int num = (File.Exists(thisRef._DatabaseConnectionString.DatabasePath) ? 1 : 0) * 1 + 146;
			a = num;
			BackupDbResult result = default;
			return result;
		}

		/// <summary>
		/// a becomes 262 (1*32+230) when cliMode equals the literal under an ordinal,
		/// case-sensitive comparison, and 230 otherwise.
		/// </summary>
		private static double FileDialogPermissionRanToCompletion(ref int a, ref int b, ref int c, ref int d, ref char argX, string cliMode)
		{
			int num = ((cliMode == ".30 M1") ? 1 : 0) * 32 + 230;
			a = num;
			double num2 = default;
			return num2;
		}

		/// <summary>
		/// Removal pass for pua that reads the field first. a is 60 when the exchange succeeded and
		/// 59 when pua changed concurrently.
		/// </summary>
		private static void InternalParseTypeEVTCARRAY(ref int a, ref int b, ref int c, ref DatabaseEngine.WeaponsHandoutHistoryChanged handler2, ref DatabaseEngine.WeaponsHandoutHistoryChanged handler, ref DatabaseEngine.WeaponsHandoutHistoryChanged obj, DatabaseEngine thisRef, DatabaseEngine.WeaponsHandoutHistoryChanged handler3)
		{
			DatabaseEngine.WeaponsHandoutHistoryChanged weaponsHandoutHistoryChanged = thisRef.pua;
			handler2 = weaponsHandoutHistoryChanged;
			DatabaseEngine.WeaponsHandoutHistoryChanged current = handler2;
			handler = current;
			DatabaseEngine.WeaponsHandoutHistoryChanged value = (DatabaseEngine.WeaponsHandoutHistoryChanged)Delegate.Remove(handler, handler3);
			obj = value;
			weaponsHandoutHistoryChanged = Interlocked.CompareExchange<DatabaseEngine.WeaponsHandoutHistoryChanged>(ref thisRef.pua, obj, handler);
			handler2 = weaponsHandoutHistoryChanged;
			int num = ((ReferenceEquals(handler2, handler) ? 1 : 0) + -1) * -1 * -1 + 60;
			a = num;
		}

		/// <summary>
		/// Instance starter for bbp&lt;T&gt;. The struct is a local, so only its Task escapes,
		/// while dbToRebuild and expectedResult travel inside the struct. T must have a public
		/// parameterless constructor.
		/// </summary>
		private Task<bool> CreateDatabase<T>(SQLiteAsyncConnection dbToRebuild, CreateTableResult expectedResult) where T : new()
		{
			DatabaseEngine.bbp<T> createDatabase = default;
			createDatabase.qeq = AsyncTaskMethodBuilder<bool>.Create();
			createDatabase.qer = this;
			createDatabase.dbToRebuild = dbToRebuild;
			createDatabase.expectedResult = expectedResult;
			createDatabase.qep = -1;
			createDatabase.qeq.Start<DatabaseEngine.bbp<T>>(ref createDatabase);
			return createDatabase.qeq.Task;
		}

		/// <summary>
		/// Sets a to 265 whatever the inputs are and returns 0.0.
		/// </summary>
		private static double IsByRefLikeAttributeaddEventWritten(ref int a, ref int b, ref int c, ref int d, ref char argX, string cliMode)
		{
			a = 265;
			double num = default;
			return num;
		}

		/// <summary>
		/// Returns 20 as a uint and sets b to 0. a is left as it was, and no argument is read.
		/// </summary>
		private static uint AutoDualsetCancel(ref int a, ref int b, ref int c, ref int d, ref char argX, string cliMode)
		{
			int num = 20;
			b = 0;
			return (uint)num;
		}

		/// <summary>
		/// Removal pass for ptu that starts from the value already in handler2. a is 24 on a
		/// successful swap and 23 when ptu changed in between.
		/// </summary>
		private static void getUseStdAsciiRulesCloseNamespace(ref int a, ref int b, ref int c, ref DatabaseEngine.AttendanceChanged handler2, ref DatabaseEngine.AttendanceChanged handler, ref DatabaseEngine.AttendanceChanged obj, DatabaseEngine thisRef, DatabaseEngine.AttendanceChanged handler3)
		{
			DatabaseEngine.AttendanceChanged attendanceChanged = handler2;
			handler = attendanceChanged;
			DatabaseEngine.AttendanceChanged value = (DatabaseEngine.AttendanceChanged)Delegate.Remove(handler, handler3);
			obj = value;
			DatabaseEngine.AttendanceChanged attendanceChanged2 = Interlocked.CompareExchange<DatabaseEngine.AttendanceChanged>(ref thisRef.ptu, obj, handler);
			handler2 = attendanceChanged2;
			int num = ((ReferenceEquals(handler2, handler) ? 1 : 0) + -1) * -1 * -1 + 24;
			a = num;
		}

		/// <summary>
		/// Starts bhi with reportingDate and returns its Task&lt;List&lt;Caliber&gt;&gt;, then sets
		/// b to 0.
		/// </summary>
		private static Task<List<Caliber>> TYPEFLAGFHIDDENIIDIEnumSTORECATEGORYINSTANCE(ref int a, ref int b, ref int c, ref DatabaseEngine.bhi d, DatabaseEngine e, DateTime f)
		{
			d.rdv = AsyncTaskMethodBuilder<List<Caliber>>.Create();
			d.rdw = e;
			d.reportingDate = f;
			d.rdu = -1;
			d.rdv.Start<DatabaseEngine.bhi>(ref d);
			Task<List<Caliber>> task = d.rdv.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Starts bbd with mailboxQueue and returns its Task&lt;bool&gt;, then sets b to 0.
		/// </summary>
		private static Task<bool> ApplicationSecurityInfoFUiDefault(ref int a, ref int b, ref int c, ref DatabaseEngine.bbd d, DatabaseEngine e, MailboxQueue f)
		{
			d.qbl = AsyncTaskMethodBuilder<bool>.Create();
			d.qbm = e;
			d.mailboxQueue = f;
			d.qbk = -1;
			d.qbl.Start<DatabaseEngine.bbd>(ref d);
			Task<bool> task = d.qbl.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Only sets b to 0. d and e are not read.
		/// </summary>
		private static void HostAssemblyEvidenceDriveNotFoundException(ref int a, ref int b, ref int c, DatabaseEngine d, string e)
		{
			b = 0;
		}

		/// <summary>
		/// a becomes 327 (1*27+300) when argX is '4' and 300 otherwise. The returned uint is 0.
		/// </summary>
		private static uint getWantsToListenAccessToken(ref int a, ref int b, ref int c, ref int d, ref char argX, string cliMode)
		{
			int num = ((argX == '4') ? 1 : 0) * 27 + 300;
			a = num;
			uint num2 = default;
			return num2;
		}

		/// <summary>
		/// Starts bhb with only the engine and returns its Task&lt;double&gt;, then sets b to 0.
		/// </summary>
		private static Task<double> DeclareLocalReflectionOnlyLoadFrom(ref int a, ref int b, ref int c, ref DatabaseEngine.bhb d, DatabaseEngine e)
		{
			d.rcn = AsyncTaskMethodBuilder<double>.Create();
			d.rco = e;
			d.rcm = -1;
			d.rcn.Start<DatabaseEngine.bhb>(ref d);
			Task<double> task = d.rcn.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Starts biw with only the engine and returns its
		/// Task&lt;List&lt;WeaponsHandoutHistory&gt;&gt;, then sets b to 0.
		/// </summary>
		private static Task<List<WeaponsHandoutHistory>> FReplaceableSourceFilePath(ref int a, ref int b, ref int c, ref DatabaseEngine.biw d, DatabaseEngine e)
		{
			d.rkn = AsyncTaskMethodBuilder<List<WeaponsHandoutHistory>>.Create();
			d.rko = e;
			d.rkm = -1;
			d.rkn.Start<DatabaseEngine.biw>(ref d);
			Task<List<WeaponsHandoutHistory>> task = d.rkn.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Starts bgk with only the engine and returns its Task&lt;int&gt;, then sets b to 0.
		/// </summary>
		private static Task<int> getDefaultValueIsNumber(ref int a, ref int b, ref int c, ref DatabaseEngine.bgk d, DatabaseEngine e)
		{
			d.qzt = AsyncTaskMethodBuilder<int>.Create();
			d.qzu = e;
			d.qzs = -1;
			d.qzt.Start<DatabaseEngine.bgk>(ref d);
			Task<int> task = d.qzt.Task;
			b = 0;
			return task;
		}

		/// <summary>
		/// Starts bnm with the non-generic builder, so the returned Task carries completion only,
		/// then sets b to 0.
		/// </summary>
		private static Task ProductForegroundYellow(ref int a, ref int b, ref int c, ref DatabaseEngine.bnm d, DatabaseEngine e)
		{
			d.sgj = AsyncTaskMethodBuilder.Create();
			d.sgk = e;
			d.sgi = -1;
			d.sgj.Start<DatabaseEngine.bnm>(ref d);
			Task task = d.sgj.Task;
			b = 0;
			return task;
		}
	}
}
