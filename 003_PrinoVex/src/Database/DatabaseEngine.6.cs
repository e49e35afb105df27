/*
 * Static step routines for DatabaseEngine that each do one small piece of work and hand the
 * outcome back through ref parameters. Each routine either writes a state number into nextState or
 * sets flow to 0, and none here does both. The caliber checks compare a string with one literal
 * and pick between two state numbers. The version checks compare the major and then the minor
 * number of the current and expected DatabaseVersion, and the major check fills expectedVersion
 * for the minor one. The delegate routines add or remove a handler on an engine field with a
 * compare-and-swap attempt whose success and lost-race outcomes lead to different states, while
 * the rest subscribe engine handlers to App.Engine events or start async state machines and return
 * their tasks.
 */
namespace PrinoVex.Database
{
	public partial class DatabaseEngine : global::System.IDisposable
	{
		/// <summary>
		/// Reports through nextState whether caliber was supplied at all. The double result stays
		/// default, so a caller learns the outcome only from nextState.
		/// </summary>
		private static double EnumBuilderSafeLocalAllocHandle(ref int nextState, ref int flow, ref int spare, ref int counter, ref char symbol, string caliber)
		{
			int isMissing;
			// The cast to object makes this a plain reference test against null, so only a truly
			// null caliber takes the else branch and any string instance counts as present.
			if ((object)caliber != null) isMissing = 0; else
			{
				isMissing = 1;
			}
			// Traced: isMissing 0 gives 0*56 + 209 = 209, and isMissing 1 gives 56 + 209 = 265,
			// the same number GetRemoveMethodPush assigns unconditionally.
			int next = (isMissing*56 + 209);
			nextState = next;
			double result = default;
			return result;
		}
		/// <summary>
		/// One attempt at adding handler to the AttendanceChanged delegate held in engine.ptu
		/// without a lock. The snapshot comes from the ref current, not from the field, so the
		/// caller must load current from engine.ptu before the first attempt. After a lost race,
		/// the exchange below has already written the field's newer value into current, ready for
		/// another attempt.
		/// </summary>
		private static void OperationalMemberPrimitiveUnTyped(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.AttendanceChanged current, ref global::PrinoVex.Database.DatabaseEngine.AttendanceChanged expected, ref global::PrinoVex.Database.DatabaseEngine.AttendanceChanged updated, global::PrinoVex.Database.DatabaseEngine engine, global::PrinoVex.Database.DatabaseEngine.AttendanceChanged handler)
		{
			global::PrinoVex.Database.DatabaseEngine.AttendanceChanged snapshot = current;
			expected = snapshot;
			// Delegate.Combine builds a new invocation list and leaves expected as it was, so
			// threads still invoking the old delegate are unaffected. With a null expected it
			// returns handler itself, which covers the first subscriber.
			global::PrinoVex.Database.DatabaseEngine.AttendanceChanged combined = (global::PrinoVex.Database.DatabaseEngine.AttendanceChanged)(object)global::System.Delegate.Combine((global::System.Delegate)expected, (global::System.Delegate)handler);
			updated = combined;
			// CompareExchange writes updated into engine.ptu only if the field still holds
			// expected by reference, and in either case returns the value it found there.
			global::PrinoVex.Database.DatabaseEngine.AttendanceChanged exchanged = global::System.Threading.Interlocked.CompareExchange<global::PrinoVex.Database.DatabaseEngine.AttendanceChanged>(ref engine.ptu, updated, expected);
			current = exchanged;
			// Reference equality of the returned value with expected tells whether the swap
			// landed. Equal gives (1 - 1)*-1*-1 + 21 = 21. Unequal, meaning another thread changed
			// the field in between, gives (0 - 1)*-1*-1 + 21 = -1 + 21 = 20.
			int next = (((object)current == (object)expected ? 1 : 0) + -1)*-1*-1 + 21;
			nextState = next;
		}
		/// <summary>
		/// Picks between two states by an exact match of caliber against "5.56x45 mm". The double
		/// result stays default.
		/// </summary>
		private static double MonitoringIsEnabledCheckSubKeyWritePermission(ref int nextState, ref int flow, ref int spare, ref int counter, ref char symbol, string caliber)
		{
			// String == is an ordinal, case-sensitive comparison and is false for null, so a null
			// or differently spelled caliber gives 0*22 + 242 = 242, while a match gives 22 + 242
			// = 264.
			int next = (caliber == "5.56x45 mm" ? 1 : 0)*22 + 242;
			nextState = next;
			double result = default;
			return result;
		}
		/// <summary>
		/// Adds handler to the WeaponsHandoutHistoryChanged delegate in engine.pua without a lock.
		/// Unlike the AttendanceChanged add, it reads the field itself first, so every call is a
		/// complete fresh attempt and needs no seeded current.
		/// </summary>
		private static void getNegativeInfinitySymbolgetUnrestricted(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.WeaponsHandoutHistoryChanged current, ref global::PrinoVex.Database.DatabaseEngine.WeaponsHandoutHistoryChanged expected, ref global::PrinoVex.Database.DatabaseEngine.WeaponsHandoutHistoryChanged updated, global::PrinoVex.Database.DatabaseEngine engine, global::PrinoVex.Database.DatabaseEngine.WeaponsHandoutHistoryChanged handler)
		{
			// The same snapshot ends up in both current and expected, and expected is the value
			// the exchange must still find in engine.pua for the new list to be stored.
			global::PrinoVex.Database.DatabaseEngine.WeaponsHandoutHistoryChanged snapshot = engine.pua;
			current = snapshot;
			global::PrinoVex.Database.DatabaseEngine.WeaponsHandoutHistoryChanged copy = current;
			expected = copy;
			// If handler is null, Combine returns expected unchanged, so the exchange below stores
			// the same reference and still counts as a success.
			global::PrinoVex.Database.DatabaseEngine.WeaponsHandoutHistoryChanged combined = (global::PrinoVex.Database.DatabaseEngine.WeaponsHandoutHistoryChanged)(object)global::System.Delegate.Combine((global::System.Delegate)expected, (global::System.Delegate)handler);
			updated = combined;
			// If another thread subscribed or unsubscribed since the read, the field no longer
			// equals expected and nothing is written, but the field's current value still comes
			// back.
			global::PrinoVex.Database.DatabaseEngine.WeaponsHandoutHistoryChanged exchanged = global::System.Threading.Interlocked.CompareExchange<global::PrinoVex.Database.DatabaseEngine.WeaponsHandoutHistoryChanged>(ref engine.pua, updated, expected);
			current = exchanged;
			// A successful swap gives 0 + 57 = 57; a lost race gives -1 + 57 = 56.
			int next = (((object)current == (object)expected ? 1 : 0) + -1)*-1*-1 + 57;
			nextState = next;
		}
		/// <summary>
		/// Minor-version half of the version check. It expects expectedVersion to be filled
		/// already, as GetTypeAndMethodNameFromSoapActionSecureString does by writing
		/// engine.GetExpectedDbVersion() into the same ref, so that routine must run first.
		/// </summary>
		private static bool ReadOnlyGetResourceStringUserData(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.Models.DatabaseVersion expectedVersion, global::PrinoVex.Database.DatabaseEngine engine, global::PrinoVex.Database.Models.DatabaseVersion currentVersion)
		{
			// Equal minor numbers give (1 - 1)*-1*2 + 159 = 159, and different ones give (0 -
			// 1)*-1*2 + 159 = 161. A major mismatch also leads to 161, so both mismatches share
			// one state.
			int next = (((currentVersion.MinorVersion == expectedVersion.MinorVersion ? 1 : 0) + -1)*-1*2 + 159);
			nextState = next;
			bool result = default;
			return result;
		}
		/// <summary>
		/// Picks between two states by an exact, case-sensitive match of caliber against ".32
		/// Long". The double result stays default.
		/// </summary>
		private static double getMinSupportedDateTimeStelemI(ref int nextState, ref int flow, ref int spare, ref int counter, ref char symbol, string caliber)
		{
			// A match gives 1*19 + 234 = 253, and anything else, null included, gives 234.
			int next = (caliber == ".32 Long" ? 1 : 0)*19 + 234;
			nextState = next;
			double result = default;
			return result;
		}
		private static void OaepHashAlgorithmgetUIContext(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.AmmunitionChanged current, ref global::PrinoVex.Database.DatabaseEngine.AmmunitionChanged expected, ref global::PrinoVex.Database.DatabaseEngine.AmmunitionChanged updated, global::PrinoVex.Database.DatabaseEngine engine, global::PrinoVex.Database.DatabaseEngine.AmmunitionChanged handler)
		{
			flow = 0;
		}
		private static void IsByValueINVOCATIONFLAGSCONSTRUCTORINVOKE(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.DbIsObsoleteHandler current, ref global::PrinoVex.Database.DatabaseEngine.DbIsObsoleteHandler expected, ref global::PrinoVex.Database.DatabaseEngine.DbIsObsoleteHandler updated, global::PrinoVex.Database.DatabaseEngine engine, global::PrinoVex.Database.DatabaseEngine.DbIsObsoleteHandler handler)
		{
			flow = 0;
		}
		private static void LdelemRefDirectorySecurity(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.DatabaseShutdownHandler current, ref global::PrinoVex.Database.DatabaseEngine.DatabaseShutdownHandler expected, ref global::PrinoVex.Database.DatabaseEngine.DatabaseShutdownHandler updated, global::PrinoVex.Database.DatabaseEngine engine, global::PrinoVex.Database.DatabaseEngine.DatabaseShutdownHandler handler)
		{
			flow = 0;
		}
		/// <summary>
		/// Same two-way caliber check, here against ".357 / 38 Spec". The spaces around the slash
		/// are part of the literal, so ".357/38 Spec" does not match.
		/// </summary>
		private static uint OutArgCountSingleCall(ref int nextState, ref int flow, ref int spare, ref int counter, ref char symbol, string caliber)
		{
			// A match gives 13 + 322 = 335, and any other value gives 322. The uint result stays
			// 0.
			int next = (caliber == ".357 / 38 Spec" ? 1 : 0)*13 + 322;
			nextState = next;
			uint result = default;
			return result;
		}
		/// <summary>
		/// Removes handler from the UserTagChangedHandler delegate in engine.puf without a lock. It
		/// takes a fresh snapshot from the field on each call.
		/// </summary>
		private static void FromCurrentSynchronizationContextLaunchMail(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.UserTagChangedHandler current, ref global::PrinoVex.Database.DatabaseEngine.UserTagChangedHandler expected, ref global::PrinoVex.Database.DatabaseEngine.UserTagChangedHandler updated, global::PrinoVex.Database.DatabaseEngine engine, global::PrinoVex.Database.DatabaseEngine.UserTagChangedHandler handler)
		{
			global::PrinoVex.Database.DatabaseEngine.UserTagChangedHandler snapshot = engine.puf;
			current = snapshot;
			global::PrinoVex.Database.DatabaseEngine.UserTagChangedHandler copy = current;
			expected = copy;
			// Delegate.Remove drops the last occurrence of handler's invocation list. It returns
			// expected itself when handler is not subscribed or is null, and returns null when the
			// last subscriber goes, so the field can become null.
			global::PrinoVex.Database.DatabaseEngine.UserTagChangedHandler remaining = (global::PrinoVex.Database.DatabaseEngine.UserTagChangedHandler)(object)global::System.Delegate.Remove((global::System.Delegate)expected, (global::System.Delegate)handler);
			updated = remaining;
			// The swap succeeds only if engine.puf still holds the snapshot; otherwise the newer
			// value is returned into current.
			global::PrinoVex.Database.DatabaseEngine.UserTagChangedHandler exchanged = global::System.Threading.Interlocked.CompareExchange<global::PrinoVex.Database.DatabaseEngine.UserTagChangedHandler>(ref engine.puf, updated, expected);
			current = exchanged;
			// Success gives 0 + 90 = 90; a lost race gives -1 + 90 = 89.
			int next = (((object)current == (object)expected ? 1 : 0) + -1)*-1*-1 + 90;
			nextState = next;
		}
		/// <summary>
		/// Two-way caliber check against ".45 BP": a match gives 29 + 304 = 333, otherwise 304,
		/// including for null.
		/// </summary>
		private static uint cbAlignmentIgnorePortablePDBsInStackTraces(ref int nextState, ref int flow, ref int spare, ref int counter, ref char symbol, string caliber)
		{
			int next = (caliber == ".45 BP" ? 1 : 0)*29 + 304;
			nextState = next;
			uint result = default;
			return result;
		}
		private static void actionIndexDetachable(ref int nextState, ref int flow, ref int spare,  global::PrinoVex.Database.DatabaseEngine engine, string value)
		{
			flow = 0;
		}
		/// <summary>
		/// Moves to a fixed state regardless of its inputs, and the caliber argument is not read.
		/// </summary>
		private static uint getDefaultBinderMaxGeneration(ref int nextState, ref int flow, ref int spare, ref int counter, ref char symbol, string caliber)
		{
			// Always 343; the uint result stays 0.
			nextState = 343;
			uint result = default;
			return result;
		}
		/// <summary>
		/// Moves to a fixed state regardless of its inputs.
		/// </summary>
		private static double GetRemoveMethodPush(ref int nextState, ref int flow, ref int spare, ref int counter, ref char symbol, string caliber)
		{
			// 265 is also the state EnumBuilderSafeLocalAllocHandle picks for a null caliber.
			nextState = 265;
			double result = default;
			return result;
		}
		/// <summary>
		/// Sets flow to 0 and returns the constant 20 as a uint. It writes no nextState, so
		/// nextState keeps whatever value the caller held.
		/// </summary>
		private static uint LegacyBehaviorgetWriteTimeout(ref int nextState, ref int flow, ref int spare, ref int counter, ref char symbol, string caliber)
		{
			int result = 20;
			flow = 0;
			return (uint)result;
		}
		/// <summary>
		/// Two-way caliber check against "9 mm" with a space, so "9mm" or "9MM" falls to the else
		/// state.
		/// </summary>
		private static double MarshalDirectiveExceptiongetInitialLeaseTime(ref int nextState, ref int flow, ref int spare, ref int counter, ref char symbol, string caliber)
		{
			// A match gives 20 + 232 = 252, and anything else gives 232.
			int next = (caliber == "9 mm" ? 1 : 0)*20 + 232;
			nextState = next;
			double result = default;
			return result;
		}
		/// <summary>
		/// Removes handler from the UserTagTypeChangedHandler delegate in engine.pue. It mirrors
		/// the UserTagChangedHandler removal, with its own field and state numbers.
		/// </summary>
		private static void CurrencyCheckAssertion(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.UserTagTypeChangedHandler current, ref global::PrinoVex.Database.DatabaseEngine.UserTagTypeChangedHandler expected, ref global::PrinoVex.Database.DatabaseEngine.UserTagTypeChangedHandler updated, global::PrinoVex.Database.DatabaseEngine engine, global::PrinoVex.Database.DatabaseEngine.UserTagTypeChangedHandler handler)
		{
			global::PrinoVex.Database.DatabaseEngine.UserTagTypeChangedHandler snapshot = engine.pue;
			current = snapshot;
			global::PrinoVex.Database.DatabaseEngine.UserTagTypeChangedHandler copy = current;
			expected = copy;
			// When the removed handler was the only one, remaining is null, and the exchange
			// writes null into engine.pue.
			global::PrinoVex.Database.DatabaseEngine.UserTagTypeChangedHandler remaining = (global::PrinoVex.Database.DatabaseEngine.UserTagTypeChangedHandler)(object)global::System.Delegate.Remove((global::System.Delegate)expected, (global::System.Delegate)handler);
			updated = remaining;
			global::PrinoVex.Database.DatabaseEngine.UserTagTypeChangedHandler exchanged = global::System.Threading.Interlocked.CompareExchange<global::PrinoVex.Database.DatabaseEngine.UserTagTypeChangedHandler>(ref engine.pue, updated, expected);
			current = exchanged;
			// Success gives 0 + 84 = 84; a lost race gives -1 + 84 = 83.
			int next = (((object)current == (object)expected ? 1 : 0) + -1)*-1*-1 + 84;
			nextState = next;
		}
		/// <summary>
		/// Sets flow to 0 and returns the constant 10.0. It does not assign nextState.
		/// </summary>
		private static double DoubleTypeInfoBindToType(ref int nextState, ref int flow, ref int spare, ref int counter, ref char symbol, string caliber)
		{
			double result = 10;
			flow = 0;
			return result;
		}
		/// <summary>
		/// Wires three of engine's handlers to wallet, wallet-transaction-history and sales-history
		/// events raised by App.Engine. App.Engine must be non-null when this runs.
		/// </summary>
		private static void StoreBitArrayEnumeratorSimple(ref int nextState, ref int flow, ref int spare,  global::PrinoVex.Database.DatabaseEngine engine)
		{
			global::PrinoVex.Core.Engine walletSource;
			// App.Engine is read again before each subscription, so all three handlers attach to
			// whatever instance the property returns at that moment.
			walletSource = App.Engine;
			// Each += adds one more invocation, so running this routine twice makes every handler
			// fire twice per event.
			walletSource.On_PP_WalletChanged += engine.Engine_On_PP_WalletChanged;
			global::PrinoVex.Core.Engine historySource;
			historySource = App.Engine;
			historySource.OnWalletTransactionHistoryChanged += engine.Engine_OnWalletTransactionHistoryChanged;
			global::PrinoVex.Core.Engine salesSource;
			salesSource = App.Engine;
			salesSource.On_PP_SalesDataHistoryChanged += engine.Engine_On_PP_SalesDataHistoryChanged;
			flow = 0;
		}
		/// <summary>
		/// Starts the async state machine bmo for shooterDataModel and returns its Task. Every
		/// launcher below follows the same order, and the order matters because Start runs the
		/// machine immediately.
		/// </summary>
		private static global::System.Threading.Tasks.Task GetRootElementGetData(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bmo stateMachine, global::PrinoVex.Database.DatabaseEngine engine, global::PrinoVex.Database.Models.ShooterDataModel shooterDataModel)
		{
			// The builder must exist before Start, because the machine completes or suspends
			// through this builder and its Task is read from it afterwards.
			stateMachine.scg = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
			// The engine and the argument are stored before Start, since the synchronous part of
			// the run already reads them.
			stateMachine.sch = engine;
			stateMachine.shooterDataModel = shooterDataModel;
			// The state field is set to -1 just before Start, with the engine and the argument
			// already in place.
			stateMachine.scf = -1;
			// Start calls MoveNext synchronously on the calling thread until the first await that
			// is not yet complete. stateMachine is passed by ref, so the caller's instance is the
			// one that runs.
			stateMachine.scg.Start<global::PrinoVex.Database.DatabaseEngine.bmo>(ref stateMachine);
			// The task may already be complete here if the body finished without suspending.
			global::System.Threading.Tasks.Task task = stateMachine.scg.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bpb with only the engine captured and returns its Task&lt;bool&gt;. The builder
		/// is the generic bool form, so the result type comes from it.
		/// </summary>
		private static global::System.Threading.Tasks.Task<bool> EventDispatcherWrapNonExceptionThrows(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bpb stateMachine, global::PrinoVex.Database.DatabaseEngine engine)
		{
			stateMachine.sqx = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool>.Create();
			stateMachine.sqy = engine;
			stateMachine.sqw = -1;
			stateMachine.sqx.Start<global::PrinoVex.Database.DatabaseEngine.bpb>(ref stateMachine);
			global::System.Threading.Tasks.Task<bool> task = stateMachine.sqx.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bir with number stored in the machine and returns a Task for a list of Weapons.
		/// </summary>
		private static global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.Weapons>> GenericWriteAssemblyFileVersionAttribute(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bir stateMachine, global::PrinoVex.Database.DatabaseEngine engine, int number)
		{
			// The builder's generic type fixes the task's result type, here List<Weapons>.
			stateMachine.rjt = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.Weapons>>.Create();
			stateMachine.rju = engine;
			stateMachine.number = number;
			stateMachine.rjs = -1;
			stateMachine.rjt.Start<global::PrinoVex.Database.DatabaseEngine.bir>(ref stateMachine);
			global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.Weapons>> task = stateMachine.rjt.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bnk with lastAppStartData stored in the machine and returns a plain Task that
		/// carries no result.
		/// </summary>
		private static global::System.Threading.Tasks.Task IsAppEarlierThanWindowsPhoneProcessId(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bnk stateMachine, global::PrinoVex.Database.DatabaseEngine engine, global::PrinoVex.Database.Models.LastAppStartData lastAppStartData)
		{
			stateMachine.sfz = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
			stateMachine.sga = engine;
			stateMachine.lastAppStartData = lastAppStartData;
			stateMachine.sfy = -1;
			stateMachine.sfz.Start<global::PrinoVex.Database.DatabaseEngine.bnk>(ref stateMachine);
			global::System.Threading.Tasks.Task task = stateMachine.sfz.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bmv with caliberTypes stored in the machine and returns a plain Task.
		/// </summary>
		private static global::System.Threading.Tasks.Task DataAvailableLastIndexOfAny(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bmv stateMachine, global::PrinoVex.Database.DatabaseEngine engine, global::PrinoVex.Database.Models.CaliberTypes caliberTypes)
		{
			stateMachine.sdi = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
			stateMachine.sdj = engine;
			stateMachine.caliberTypes = caliberTypes;
			stateMachine.sdh = -1;
			stateMachine.sdi.Start<global::PrinoVex.Database.DatabaseEngine.bmv>(ref stateMachine);
			global::System.Threading.Tasks.Task task = stateMachine.sdi.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bep with no argument besides the engine and returns a Task for a list of Caliber.
		/// </summary>
		private static global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.Caliber>> IMuiResourceTypeIdStringEntryStobj(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bep stateMachine, global::PrinoVex.Database.DatabaseEngine engine)
		{
			stateMachine.qsa = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.Caliber>>.Create();
			stateMachine.qsb = engine;
			stateMachine.qrz = -1;
			stateMachine.qsa.Start<global::PrinoVex.Database.DatabaseEngine.bep>(ref stateMachine);
			global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.Caliber>> task = stateMachine.qsa.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bnc with weaponHandoutHistory stored and returns a plain Task.
		/// </summary>
		private static global::System.Threading.Tasks.Task DTTToBaseString(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bnc stateMachine, global::PrinoVex.Database.DatabaseEngine engine, global::PrinoVex.Database.Models.WeaponsHandoutHistory weaponHandoutHistory)
		{
			stateMachine.sek = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
			stateMachine.sel = engine;
			stateMachine.weaponHandoutHistory = weaponHandoutHistory;
			stateMachine.sej = -1;
			stateMachine.sek.Start<global::PrinoVex.Database.DatabaseEngine.bnc>(ref stateMachine);
			global::System.Threading.Tasks.Task task = stateMachine.sek.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bcj with only the engine captured and returns a Task for a list of
		/// SalesDataHistory.
		/// </summary>
		private static global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.SalesDataHistory>> IsFullTypeNameSetExplicitSchedulerPair(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bcj stateMachine, global::PrinoVex.Database.DatabaseEngine engine)
		{
			stateMachine.qia = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.SalesDataHistory>>.Create();
			stateMachine.qib = engine;
			stateMachine.qhz = -1;
			stateMachine.qia.Start<global::PrinoVex.Database.DatabaseEngine.bcj>(ref stateMachine);
			global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.SalesDataHistory>> task = stateMachine.qia.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bpq with only the engine captured and returns a Task&lt;bool&gt;.
		/// </summary>
		private static global::System.Threading.Tasks.Task<bool> DefineManifestResourceCMSFILEWRITABLETYPEAPPLICATIONDATA(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bpq stateMachine, global::PrinoVex.Database.DatabaseEngine engine)
		{
			stateMachine.suh = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool>.Create();
			stateMachine.sui = engine;
			stateMachine.sug = -1;
			stateMachine.suh.Start<global::PrinoVex.Database.DatabaseEngine.bpq>(ref stateMachine);
			global::System.Threading.Tasks.Task<bool> task = stateMachine.suh.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bpr with only the engine captured and returns a Task&lt;bool&gt;. The layout
		/// matches bpq, with its own field names.
		/// </summary>
		private static global::System.Threading.Tasks.Task<bool> ValueTypeDispose(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bpr stateMachine, global::PrinoVex.Database.DatabaseEngine engine)
		{
			stateMachine.sup = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool>.Create();
			stateMachine.suq = engine;
			stateMachine.suo = -1;
			stateMachine.sup.Start<global::PrinoVex.Database.DatabaseEngine.bpr>(ref stateMachine);
			global::System.Threading.Tasks.Task<bool> task = stateMachine.sup.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bjs with memberRowGuid stored in the machine and returns a Task&lt;bool&gt;.
		/// </summary>
		private static global::System.Threading.Tasks.Task<bool> SetProfileRootMapViewToReadOnlyCollectionAdapter(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bjs stateMachine, global::PrinoVex.Database.DatabaseEngine engine, global::System.Guid memberRowGuid)
		{
			stateMachine.rnx = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool>.Create();
			stateMachine.rny = engine;
			stateMachine.memberRowGuid = memberRowGuid;
			stateMachine.rnw = -1;
			stateMachine.rnx.Start<global::PrinoVex.Database.DatabaseEngine.bjs>(ref stateMachine);
			global::System.Threading.Tasks.Task<bool> task = stateMachine.rnx.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bjg with both flags, isCheckedOut and isMaintenanceEnabled, stored and returns a
		/// Task for a list of Weapons.
		/// </summary>
		private static global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.Weapons>> EventMapSectionLocalized(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bjg stateMachine, global::PrinoVex.Database.DatabaseEngine engine, bool isCheckedOut, bool isMaintenanceEnabled)
		{
			stateMachine.rmb = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.Weapons>>.Create();
			stateMachine.rmc = engine;
			// Both flags are copied before Start, because the machine reads them as soon as it
			// runs.
			stateMachine.isCheckedOut = isCheckedOut;
			stateMachine.isMaintenanceEnabled = isMaintenanceEnabled;
			stateMachine.rma = -1;
			stateMachine.rmb.Start<global::PrinoVex.Database.DatabaseEngine.bjg>(ref stateMachine);
			global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.Weapons>> task = stateMachine.rmb.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bkh with canteenItems and fromNetMQ stored and returns a Task for an
		/// IsNewerRecordResponse.
		/// </summary>
		private static global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.IsNewerRecordResponse> BSTRMarshalerUnsafeDeserialize(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bkh stateMachine, global::PrinoVex.Database.DatabaseEngine engine, global::PrinoVex.Database.Models.CanteenItems canteenItems, bool fromNetMQ)
		{
			stateMachine.rqn = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::PrinoVex.Database.Models.IsNewerRecordResponse>.Create();
			stateMachine.rqo = engine;
			stateMachine.canteenItems = canteenItems;
			stateMachine.fromNetMQ = fromNetMQ;
			stateMachine.rqm = -1;
			stateMachine.rqn.Start<global::PrinoVex.Database.DatabaseEngine.bkh>(ref stateMachine);
			global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.IsNewerRecordResponse> task = stateMachine.rqn.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bds with only the engine captured and returns a Task&lt;int&gt;.
		/// </summary>
		private static global::System.Threading.Tasks.Task<int> InternalSTTimeoutException(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bds stateMachine, global::PrinoVex.Database.DatabaseEngine engine)
		{
			stateMachine.qoh = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<int>.Create();
			stateMachine.qoi = engine;
			stateMachine.qog = -1;
			stateMachine.qoh.Start<global::PrinoVex.Database.DatabaseEngine.bds>(ref stateMachine);
			global::System.Threading.Tasks.Task<int> task = stateMachine.qoh.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bjq with category stored and returns a Task for a list of YE_TotalSales from the
		/// PdfReports models.
		/// </summary>
		private static global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.PdfReports.Models.YE_TotalSales>> setTagsgetTimeSeparator(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bjq stateMachine, global::PrinoVex.Database.DatabaseEngine engine, string category)
		{
			stateMachine.rnp = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::System.Collections.Generic.List<global::PrinoVex.PdfReports.Models.YE_TotalSales>>.Create();
			stateMachine.rnq = engine;
			stateMachine.category = category;
			stateMachine.rno = -1;
			stateMachine.rnp.Start<global::PrinoVex.Database.DatabaseEngine.bjq>(ref stateMachine);
			global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.PdfReports.Models.YE_TotalSales>> task = stateMachine.rnp.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bhf with searchCriteria stored and returns a Task for a list of ShooterDataModel.
		/// </summary>
		private static global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.ShooterDataModel>> ScopeGetInstance(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bhf stateMachine, global::PrinoVex.Database.DatabaseEngine engine, string searchCriteria)
		{
			stateMachine.rdh = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.ShooterDataModel>>.Create();
			stateMachine.rdi = engine;
			stateMachine.searchCriteria = searchCriteria;
			stateMachine.rdg = -1;
			stateMachine.rdh.Start<global::PrinoVex.Database.DatabaseEngine.bhf>(ref stateMachine);
			global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.ShooterDataModel>> task = stateMachine.rdh.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bgu with memberRowGuid stored and returns a Task for a list of
		/// IntroduceeRegister.
		/// </summary>
		private static global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.IntroduceeRegister>> getDeclaredNestedTypesValueTypeFixupInfo(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bgu stateMachine, global::PrinoVex.Database.DatabaseEngine engine, global::System.Guid memberRowGuid)
		{
			stateMachine.rbi = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.IntroduceeRegister>>.Create();
			stateMachine.rbj = engine;
			stateMachine.memberRowGuid = memberRowGuid;
			stateMachine.rbh = -1;
			stateMachine.rbi.Start<global::PrinoVex.Database.DatabaseEngine.bgu>(ref stateMachine);
			global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.IntroduceeRegister>> task = stateMachine.rbi.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts beg with only the engine captured and returns a Task for an
		/// IEnumerable&lt;string&gt;.
		/// </summary>
		private static global::System.Threading.Tasks.Task<global::System.Collections.Generic.IEnumerable<string>> GetAssemblyIdentityGetAssemblyInformation(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.beg stateMachine, global::PrinoVex.Database.DatabaseEngine engine)
		{
			stateMachine.qqq = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::System.Collections.Generic.IEnumerable<string>>.Create();
			stateMachine.qqr = engine;
			stateMachine.qqp = -1;
			stateMachine.qqq.Start<global::PrinoVex.Database.DatabaseEngine.beg>(ref stateMachine);
			global::System.Threading.Tasks.Task<global::System.Collections.Generic.IEnumerable<string>> task = stateMachine.qqq.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bdw with rowGuid stored and returns a Task for an AttendanceHistory.
		/// </summary>
		private static global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.AttendanceHistory> UpArrowCRMkeysNoFault(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bdw stateMachine, global::PrinoVex.Database.DatabaseEngine engine, global::System.Guid rowGuid)
		{
			stateMachine.qox = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::PrinoVex.Database.Models.AttendanceHistory>.Create();
			stateMachine.qoy = engine;
			stateMachine.rowGuid = rowGuid;
			stateMachine.qow = -1;
			stateMachine.qox.Start<global::PrinoVex.Database.DatabaseEngine.bdw>(ref stateMachine);
			global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.AttendanceHistory> task = stateMachine.qox.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bjx with the member guid and date stored and returns a Task&lt;bool&gt;. In this
		/// machine the guid field is spelled MemberRowGuid with a capital M, and the engine goes
		/// into rox.
		/// </summary>
		private static global::System.Threading.Tasks.Task<bool> AccessAllowedCallbackObjectTypeContractsAreFor(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bjx stateMachine, global::PrinoVex.Database.DatabaseEngine engine, global::System.Guid memberRowGuid, global::System.DateTime date)
		{
			stateMachine.rou = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool>.Create();
			stateMachine.rox = engine;
			stateMachine.MemberRowGuid = memberRowGuid;
			stateMachine.date = date;
			stateMachine.rot = -1;
			stateMachine.rou.Start<global::PrinoVex.Database.DatabaseEngine.bjx>(ref stateMachine);
			global::System.Threading.Tasks.Task<bool> task = stateMachine.rou.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bpp with only the engine captured and returns a Task&lt;bool&gt;.
		/// </summary>
		private static global::System.Threading.Tasks.Task<bool> MdagetUserEntryPoint(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bpp stateMachine, global::PrinoVex.Database.DatabaseEngine engine)
		{
			stateMachine.suc = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool>.Create();
			stateMachine.sud = engine;
			stateMachine.sub = -1;
			stateMachine.suc.Start<global::PrinoVex.Database.DatabaseEngine.bpp>(ref stateMachine);
			global::System.Threading.Tasks.Task<bool> task = stateMachine.suc.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bld with showDeletedItems stored and returns a Task for a single
		/// ShooterDataModel.
		/// </summary>
		private static global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.ShooterDataModel> CMSENTRYPOINTFLAGCUSTOMUXCOREFILENOTFOUND(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bld stateMachine, global::PrinoVex.Database.DatabaseEngine engine, bool showDeletedItems)
		{
			stateMachine.rtx = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::PrinoVex.Database.Models.ShooterDataModel>.Create();
			stateMachine.rty = engine;
			stateMachine.showDeletedItems = showDeletedItems;
			stateMachine.rtw = -1;
			stateMachine.rtx.Start<global::PrinoVex.Database.DatabaseEngine.bld>(ref stateMachine);
			global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.ShooterDataModel> task = stateMachine.rtx.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bnb with weapon stored and returns a plain Task.
		/// </summary>
		private static global::System.Threading.Tasks.Task AttributeTargetsObjectNull(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bnb stateMachine, global::PrinoVex.Database.DatabaseEngine engine, global::PrinoVex.Database.Models.Weapons weapon)
		{
			stateMachine.seg = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
			stateMachine.seh = engine;
			stateMachine.weapon = weapon;
			stateMachine.sef = -1;
			stateMachine.seg.Start<global::PrinoVex.Database.DatabaseEngine.bnb>(ref stateMachine);
			global::System.Threading.Tasks.Task task = stateMachine.seg.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bjb with rowGuid stored and returns a Task for a WeaponTypes.
		/// </summary>
		private static global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.WeaponTypes> OpenExistingResultCCMACPASCAL(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bjb stateMachine, global::PrinoVex.Database.DatabaseEngine engine, global::System.Guid rowGuid)
		{
			stateMachine.rlh = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::PrinoVex.Database.Models.WeaponTypes>.Create();
			stateMachine.rli = engine;
			stateMachine.rowGuid = rowGuid;
			stateMachine.rlg = -1;
			stateMachine.rlh.Start<global::PrinoVex.Database.DatabaseEngine.bjb>(ref stateMachine);
			global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.WeaponTypes> task = stateMachine.rlh.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts biz with weaponType, an EnumWeaponTypes value, stored and returns a Task for a
		/// WeaponTypes. It gives the same result type as the rowGuid form above.
		/// </summary>
		private static global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.WeaponTypes> IsSealedDependentOSMetadataBuildNumber(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.biz stateMachine, global::PrinoVex.Database.DatabaseEngine engine, global::PrinoVex.Models.EnumWeaponTypes weaponType)
		{
			stateMachine.rkz = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::PrinoVex.Database.Models.WeaponTypes>.Create();
			stateMachine.rla = engine;
			stateMachine.weaponType = weaponType;
			stateMachine.rky = -1;
			stateMachine.rkz.Start<global::PrinoVex.Database.DatabaseEngine.biz>(ref stateMachine);
			global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.WeaponTypes> task = stateMachine.rkz.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bpt with only the engine captured and returns a Task&lt;bool&gt;.
		/// </summary>
		private static global::System.Threading.Tasks.Task<bool> TemporaryTYPEFLAGFRESTRICTED(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bpt stateMachine, global::PrinoVex.Database.DatabaseEngine engine)
		{
			stateMachine.svg = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool>.Create();
			stateMachine.svh = engine;
			stateMachine.svf = -1;
			stateMachine.svg.Start<global::PrinoVex.Database.DatabaseEngine.bpt>(ref stateMachine);
			global::System.Threading.Tasks.Task<bool> task = stateMachine.svg.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bbt with rowGuid stored and returns a Task&lt;bool&gt;.
		/// </summary>
		private static global::System.Threading.Tasks.Task<bool> XmlSegmentLdobj(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bbt stateMachine, global::PrinoVex.Database.DatabaseEngine engine, global::System.Guid rowGuid)
		{
			stateMachine.qfl = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool>.Create();
			stateMachine.qfm = engine;
			stateMachine.rowGuid = rowGuid;
			stateMachine.qfk = -1;
			stateMachine.qfl.Start<global::PrinoVex.Database.DatabaseEngine.bbt>(ref stateMachine);
			global::System.Threading.Tasks.Task<bool> task = stateMachine.qfl.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bew with only the engine captured and returns a Task for a list of
		/// ShooterDataModel.
		/// </summary>
		private static global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.ShooterDataModel>> getInstanceECB(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bew stateMachine, global::PrinoVex.Database.DatabaseEngine engine)
		{
			stateMachine.qtc = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.ShooterDataModel>>.Create();
			stateMachine.qtd = engine;
			stateMachine.qtb = -1;
			stateMachine.qtc.Start<global::PrinoVex.Database.DatabaseEngine.bew>(ref stateMachine);
			global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::PrinoVex.Database.Models.ShooterDataModel>> task = stateMachine.qtc.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bki with attendanceStatusType and fromNetMQ stored and returns a Task for an
		/// IsNewerRecordResponse.
		/// </summary>
		private static global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.IsNewerRecordResponse> PostalCodeOnStop(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bki stateMachine, global::PrinoVex.Database.DatabaseEngine engine, global::PrinoVex.Database.Models.AttendanceStatusType attendanceStatusType, bool fromNetMQ)
		{
			stateMachine.rqr = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::PrinoVex.Database.Models.IsNewerRecordResponse>.Create();
			stateMachine.rqs = engine;
			stateMachine.attendanceStatusType = attendanceStatusType;
			stateMachine.fromNetMQ = fromNetMQ;
			stateMachine.rqq = -1;
			stateMachine.rqr.Start<global::PrinoVex.Database.DatabaseEngine.bki>(ref stateMachine);
			global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.IsNewerRecordResponse> task = stateMachine.rqr.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// One attempt at adding handler to the DatabaseShutdownHandler delegate in engine.pts.
		/// Like the AttendanceChanged add, it snapshots from the ref current, so the caller must
		/// seed current from engine.pts before the first attempt.
		/// </summary>
		private static void getDependentOSDataReadAsyncInternald(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.DatabaseShutdownHandler current, ref global::PrinoVex.Database.DatabaseEngine.DatabaseShutdownHandler expected, ref global::PrinoVex.Database.DatabaseEngine.DatabaseShutdownHandler updated, global::PrinoVex.Database.DatabaseEngine engine, global::PrinoVex.Database.DatabaseEngine.DatabaseShutdownHandler handler)
		{
			global::PrinoVex.Database.DatabaseEngine.DatabaseShutdownHandler snapshot = current;
			expected = snapshot;
			global::PrinoVex.Database.DatabaseEngine.DatabaseShutdownHandler combined = (global::PrinoVex.Database.DatabaseEngine.DatabaseShutdownHandler)(object)global::System.Delegate.Combine((global::System.Delegate)expected, (global::System.Delegate)handler);
			updated = combined;
			// After a lost race, the field's newer value comes back into current, so a further
			// attempt starts from it.
			global::PrinoVex.Database.DatabaseEngine.DatabaseShutdownHandler exchanged = global::System.Threading.Interlocked.CompareExchange<global::PrinoVex.Database.DatabaseEngine.DatabaseShutdownHandler>(ref engine.pts, updated, expected);
			current = exchanged;
			// Success gives 0 + 9 = 9; a lost race gives -1 + 9 = 8.
			int next = (((object)current == (object)expected ? 1 : 0) + -1)*-1*-1 + 9;
			nextState = next;
		}
		/// <summary>
		/// Major-version half of the version check. It also writes the engine's expected version
		/// into expectedVersion for the minor check.
		/// </summary>
		private static bool GetTypeAndMethodNameFromSoapActionSecureString(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.Models.DatabaseVersion expectedVersion, global::PrinoVex.Database.DatabaseEngine engine, global::PrinoVex.Database.Models.DatabaseVersion currentVersion)
		{
			// The expected version is fetched once here and handed out through the ref, so the
			// minor check reuses it without calling GetExpectedDbVersion again.
			global::PrinoVex.Database.Models.DatabaseVersion expected = engine.GetExpectedDbVersion();
			expectedVersion = expected;
			// Equal major numbers give (1 - 1)*-1*3 + 158 = 158. Different ones give (0 - 1)*-1*3
			// + 158 = 161, the same state a minor mismatch reaches.
			int next = ((currentVersion.MajorVersion == expectedVersion.MajorVersion ? 1 : 0) + -1)*-1*3 + 158;
			nextState = next;
			bool result = default;
			return result;
		}
		/// <summary>
		/// Starts bow with rowGuid, memberRowGuid and checkedOut stored and returns a Task for a
		/// SaveWeaponResponse.
		/// </summary>
		private static global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.SaveWeaponResponse> RSAPKCSSHASignatureDescriptionDXNM(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bow stateMachine, global::PrinoVex.Database.DatabaseEngine engine, global::System.Guid rowGuid, global::System.Guid memberRowGuid, bool checkedOut)
		{
			stateMachine.spq = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::PrinoVex.Database.Models.SaveWeaponResponse>.Create();
			stateMachine.spr = engine;
			// All three arguments are copied before Start, since the machine's first run reads
			// them immediately.
			stateMachine.rowGuid = rowGuid;
			stateMachine.memberRowGuid = memberRowGuid;
			stateMachine.checkedOut = checkedOut;
			stateMachine.spp = -1;
			stateMachine.spq.Start<global::PrinoVex.Database.DatabaseEngine.bow>(ref stateMachine);
			global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.SaveWeaponResponse> task = stateMachine.spq.Task;
			flow = 0;
			return task;
		}
		/// <summary>
		/// Starts bhm with rowGuid stored and returns a Task for a Target.
		/// </summary>
		private static global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.Target> getTwoLetterISOLanguageNameCMSSECTIONIDCOUNTERSECTION(ref int nextState, ref int flow, ref int spare, ref global::PrinoVex.Database.DatabaseEngine.bhm stateMachine, global::PrinoVex.Database.DatabaseEngine engine, global::System.Guid rowGuid)
		{
			stateMachine.rew = global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::PrinoVex.Database.Models.Target>.Create();
			stateMachine.rex = engine;
			stateMachine.rowGuid = rowGuid;
			stateMachine.rev = -1;
			stateMachine.rew.Start<global::PrinoVex.Database.DatabaseEngine.bhm>(ref stateMachine);
			global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.Target> task = stateMachine.rew.Task;
			flow = 0;
			return task;
		}
	}
}
