/*
 * Saves SYTAREX records through async state machines that are split into static step functions.
 * Each step receives the machine's locals by reference, does one piece of work, and then either
 * writes the next step number into state or leaves through a branch/target pair. The SytarexTypes
 * machine follows this sequence. It requests the database lock named SaveSYTAREX_Types. It asks
 * the engine whether the stored record is newer. It may assign a new RowGuid and then inserts or
 * updates. It releases the lock once the row count arrives. Some routes notify the message queue.
 * Finally it completes its builder with the record or with the caught exception. Before every
 * suspension, a step stores the awaiter in a struct field and writes a resume marker into both
 * currentState and skn, and the dispatch steps turn that marker back into a step number.
 */
namespace PrinoVex.Database
{
	public partial class DatabaseEngine : global::System.IDisposable
	{
		private partial struct bnz : global::System.Runtime.CompilerServices.IAsyncStateMachine
		{
			/// <summary>
			/// Takes the outgoing value from the machine's sytarexResult field and leaves through
			/// branch 63 with target 52 instead of choosing a new state, so no further step is
			/// picked in this pass.
			/// </summary>
			private static void ApplicationTrustManagersetResponseXmlNamespace(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::PrinoVex.Database.Models.SytarexResults result, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.bnz machine)
			{
				// Returns the same SYTAREX result instance that was passed in, not a copy re-read from
				// the store.
				global::PrinoVex.Database.Models.SytarexResults sytarexResults = machine.sytarexResult;
				result = sytarexResults;
				branch = 63;
				target = 52;
			}

			/// <summary>
			/// Serializes the whole result to JSON for the information log before InsertAsync
			/// starts, so the logged text shows the object exactly as it is handed to the insert.
			/// </summary>
			private static void DeltaCommonNumberSeparator(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::PrinoVex.Database.Models.SytarexResults result, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.bnz machine)
			{
				global::Microsoft.Extensions.Logging.LoggerExtensions.LogInformation(engine._Log, "Inserting new SYTAREX result: {json}", Newtonsoft.Json.JsonConvert.SerializeObject(machine.sytarexResult));
				global::System.Runtime.CompilerServices.TaskAwaiter<int> taskAwaiter = engine._database.InsertAsync(machine.sytarexResult).GetAwaiter();
				rowsAwaiter = taskAwaiter;
				// Completed tasks skip two states ahead: an already-finished insert gives 1*2+36 =
				// 38 and carries on in the same pass, while a pending one gives 36, where the
				// machine parks on rowsAwaiter.
				int num = global::System.Convert.ToInt32(rowsAwaiter.IsCompleted) * 2 + 36;
				state = num;
			}

			/// <summary>
			/// Picks the resume entry from currentState. Values 0 to 3 keep their value, and any
			/// other value, including -1, collapses to 4, so the resulting state falls between 54
			/// and 58.
			/// </summary>
			private static void SurrogateForCyclicalReferenceProtectedResources(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::PrinoVex.Database.Models.SytarexResults result, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.bnz machine)
			{
				int num = currentState;
				// The unsigned cast turns negatives into huge numbers. For currentState -1 the
				// test is true and num becomes -1 - (-5) = 4, giving state 58. For currentState 2
				// the test is false, num stays 2, and the state is 56.
				num -= (num - 4) * global::System.Convert.ToInt32((uint)num > 3u);
				int num2 = num + 54;
				state = num2;
			}

			/// <summary>
			/// Starts the same insert as the logging step above, but writes no log line first; the
			/// completion check sends it to the same states, 36 or 38.
			/// </summary>
			private static void CallBackHelperIHashCodeProvider(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::PrinoVex.Database.Models.SytarexResults result, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.bnz machine)
			{
				global::System.Runtime.CompilerServices.TaskAwaiter<int> taskAwaiter = engine._database.InsertAsync(machine.sytarexResult).GetAwaiter();
				rowsAwaiter = taskAwaiter;
				int num = global::System.Convert.ToInt32(rowsAwaiter.IsCompleted) * 2 + 36;
				state = num;
			}

			/// <summary>
			/// Runs a one-time static setup routine when the type is first used, before any of its
			/// steps execute.
			/// </summary>
			static bnz()
			{
				global::PrinoVex.Database.DatabaseEngine.bnz.GetDaylightChangesAppendFormat();
			}
		}

		[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
		private partial struct boa : global::System.Runtime.CompilerServices.IAsyncStateMachine
		{
			/// <summary>
			/// Resume marker kept on the machine itself. Steps set it to 0, 2 or 3 just before
			/// suspending, to -1 after a row-count resume, and to -2 once the task has a result or
			/// an exception.
			/// </summary>
			public int skn;

			/// <summary>
			/// Builder behind the returned task. Steps complete it with SetResult or SetException,
			/// and they register continuations on it with AwaitUnsafeOnCompleted, passing the
			/// machine by reference.
			/// </summary>
			public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::PrinoVex.Database.Models.SytarexTypes> sko;

			public global::PrinoVex.Database.DatabaseEngine skp;

			/// <summary>
			/// Passed to IsNewerRecord together with the record, and also consulted by several
			/// later steps. For example, it decides whether the newer-record verdict is used at
			/// all.
			/// </summary>
			public bool FromNetMQ;

			/// <summary>
			/// The record being saved. A step may overwrite its RowGuid, and the success routes
			/// return this same reference as the task result.
			/// </summary>
			public global::PrinoVex.Database.Models.SytarexTypes sytarexType;

			/// <summary>
			/// Holds the lock awaiter while the machine is suspended at marker 0.
			/// </summary>
			private global::System.Runtime.CompilerServices.TaskAwaiter skq;

			/// <summary>
			/// Slot for the IsNewerRecord awaiter while the machine waits on that call.
			/// </summary>
			private global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> skr;

			/// <summary>
			/// Holds the row-count awaiter across suspensions at markers 2 and 3. The resume step
			/// reads it back and then resets the field to default, so the machine no longer
			/// references the finished task.
			/// </summary>
			private global::System.Runtime.CompilerServices.TaskAwaiter<int> sks;

			private static nint[] EndGetRequestStreamResourceWriter;

			/// <summary>
			/// Chooses between a logging route and a silent one. With information logging enabled
			/// the state is 0 + 35 = 35; with it disabled the state is 36.
			/// </summary>
			private static void RSAPKCSKeyExchangeFormatterRemotingMethodCachedData(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				int num = global::System.Convert.ToInt32(!engine._Log.IsEnabled(global::Microsoft.Extensions.Logging.LogLevel.Information));
				int num2 = num + 35;
				state = num2;
			}

			/// <summary>
			/// Resume dispatch for the row-count awaits: marker 3 resumes at step 32, and any other
			/// marker resumes at step 16.
			/// </summary>
			private static void DigitIsDiscretionaryAclCanonical(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				state = global::System.Convert.ToInt32(currentState == 3) * 16 + 16;
			}

			/// <summary>
			/// Asks the engine about the stored copy, passing the record and its NetMQ origin. A
			/// finished task continues at 1*2+8 = 10, and an unfinished one goes to 8 to suspend.
			/// </summary>
			private static void getGroupsRTLOSVERSIONINFOEX(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> taskAwaiter = engine.IsNewerRecord(machine.sytarexType, machine.FromNetMQ).GetAwaiter();
				newerAwaiter = taskAwaiter;
				int num = global::System.Convert.ToInt32(newerAwaiter.IsCompleted) * 2 + 8;
				state = num;
			}

			/// <summary>
			/// A missing record (RecordExists false) gives 1*8+18 = 26, and an existing record
			/// gives 18, so the two cases take separate routes.
			/// </summary>
			private static void ResolveSystemPolicyGetMethodFromHandle(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				int num = global::System.Convert.ToInt32(!newerResponse.RecordExists);
				int num2 = num * 8 + 18;
				state = num2;
			}

			/// <summary>
			/// Unconditional jump to step 14, with no work of its own.
			/// </summary>
			private static void ControlKeyStateGetCustomAttribute(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				state = 14;
			}

			/// <summary>
			/// Starts the insert without a log line. A completed insert continues at 33, and a
			/// pending one goes to 31 to suspend; the logging insert uses the same pair.
			/// </summary>
			private static void StreamLongList(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				global::System.Runtime.CompilerServices.TaskAwaiter<int> taskAwaiter = engine._database.InsertAsync(machine.sytarexType).GetAwaiter();
				rowsAwaiter = taskAwaiter;
				int num = global::System.Convert.ToInt32(rowsAwaiter.IsCompleted) * 2 + 31;
				state = num;
			}

			/// <summary>
			/// Suspends on the lock. Marker 0 is written to both currentState and skn before
			/// AwaitUnsafeOnCompleted is called, because once the continuation is registered it may
			/// run at any time and must already find the marker and the awaiter in place.
			/// </summary>
			private static void DisablePrivateReflectionAttributegetKeyExchangeAlgorithm(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				ref global::PrinoVex.Database.DatabaseEngine.boa machineRef = ref machine;
				int num = 0;
				int num2 = num;
				currentState = num2;
				machineRef.skn = num;
				// Keeping the awaiter in skq lets a later step read it back after the machine is
				// re-entered.
				machine.skq = lockAwaiter;
				machine.sko.AwaitUnsafeOnCompleted(ref lockAwaiter, ref machine);
				// Leaves through branch 59 to target 47 without a value. The task stays incomplete
				// until the awaited lock finishes and the builder resumes the machine.
				branch = 59;
				target = 47;
			}

			/// <summary>
			/// Suspends on the row-count await with marker 3, which the row-count dispatch (the
			/// currentState == 3 test) sends to step 32 on resume.
			/// </summary>
			private static void FileNotFoundExceptionManifestBuilder(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				ref global::PrinoVex.Database.DatabaseEngine.boa machineRef = ref machine;
				int num = 3;
				int num2 = num;
				currentState = num2;
				machineRef.skn = num;
				machine.sks = rowsAwaiter;
				// The builder resumes this same machine once the insert or update task finishes;
				// until then the caller holds an unfinished task.
				machine.sko.AwaitUnsafeOnCompleted(ref rowsAwaiter, ref machine);
				branch = 59;
				target = 47;
			}

			/// <summary>
			/// Chooses the record as the result and leaves through branch 59 to target 46, the exit
			/// shared by every step here that has a value to return.
			/// </summary>
			private static void FormatgetClaimsPrincipalSelector(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				result = machine.sytarexType;
				branch = 59;
				target = 46;
			}

			/// <summary>
			/// Same suspension as the step above but with marker 2. The dispatch tests only for 3,
			/// so this await resumes at step 16; the marker is what tells the two row-count awaits
			/// apart.
			/// </summary>
			private static void GacIdentityPermissionAttributeRequires(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				ref global::PrinoVex.Database.DatabaseEngine.boa machineRef = ref machine;
				int num = 2;
				int num2 = num;
				currentState = num2;
				machineRef.skn = num;
				machine.sks = rowsAwaiter;
				machine.sko.AwaitUnsafeOnCompleted(ref rowsAwaiter, ref machine);
				branch = 59;
				target = 47;
			}

			/// <summary>
			/// Convert.ToInt32 turns the verdict into 0 or 1 to choose between adjacent states: a
			/// newer record goes to 13, and otherwise the state is 12.
			/// </summary>
			private static void CancellationPendingForm(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				state = 12 + global::System.Convert.ToInt32(newerResponse.IsNewerRecord);
			}

			/// <summary>
			/// Catch step. It keeps the caught exception and goes to 40 when error logging is
			/// enabled, or to 41 when it is disabled.
			/// </summary>
			private static void opEqualityIncreaseQuota(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				global::System.Exception ex = caught;
				exception = ex;
				int num = 40 + global::System.Convert.ToInt32(!engine._Log.IsEnabled(global::Microsoft.Extensions.Logging.LogLevel.Error));
				state = num;
			}

			/// <summary>
			/// Synchronous row-count path: reads the count and releases the lock immediately,
			/// before the count is inspected. Exactly one affected row gives 1*4+34 = 38, and any
			/// other count, including 0, gives 34.
			/// </summary>
			private static void CCSYSCALLLocalizationResources(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				int count = rowsAwaiter.GetResult();
				rows = count;
				// Uses the same lock name that was passed to LockDb earlier in this machine.
				engine.UnlockDb("SaveSYTAREX_Types");
				int num = global::System.Convert.ToInt32(1 == rows) * 4 + 34;
				state = num;
			}

			/// <summary>
			/// Fault step. It marks the machine finished with -2 and faults the task with the
			/// caught exception, then leaves through the suspension exit (target 47) because there
			/// is no value to return.
			/// </summary>
			private static void InstanceSign(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				global::System.Exception ex = caught;
				fault = ex;
				machine.skn = -2;
				machine.sko.SetException(fault);
				branch = 59;
				target = 47;
			}

			/// <summary>
			/// Releases the lock and returns the record unchanged. It is the only value-returning
			/// step here that unlocks; the row-count steps unlock on their own.
			/// </summary>
			private static void GetUserStringRaiseDeserializationEvent(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				engine.UnlockDb("SaveSYTAREX_Types");
				global::PrinoVex.Database.Models.SytarexTypes sytarexType = machine.sytarexType;
				result = sytarexType;
				branch = 59;
				target = 46;
			}

			/// <summary>
			/// Announces the record on the application's message queue and then picks it as the
			/// result, so the notification is issued before the task is completed.
			/// </summary>
			private static void IEnumeratorGetCertHashString(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				App.Engine.MessageQueue.SytarexTypesUpdated(machine.sytarexType);
				global::PrinoVex.Database.Models.SytarexTypes sytarexType = machine.sytarexType;
				result = sytarexType;
				branch = 59;
				target = 46;
			}

			/// <summary>
			/// Returns the record without any message-queue notification and without touching the
			/// lock.
			/// </summary>
			private static void AssemblyDefaultAliasAttributeReferenceCountValue(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				global::PrinoVex.Database.Models.SytarexTypes sytarexType = machine.sytarexType;
				result = sytarexType;
				branch = 59;
				target = 46;
			}

			/// <summary>
			/// Same notify-then-return action as the earlier notifying step, reached from a
			/// different step number.
			/// </summary>
			private static void BrGetDeclaredMethod(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				App.Engine.MessageQueue.SytarexTypesUpdated(machine.sytarexType);
				global::PrinoVex.Database.Models.SytarexTypes sytarexType = machine.sytarexType;
				result = sytarexType;
				branch = 59;
				target = 46;
			}

			/// <summary>
			/// Records that arrived through NetMQ go to step 25, and all others go to 24.
			/// </summary>
			private static void getByteCapacityBuiltinPerformanceMonitoringUsersSid(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				state = 24 + global::System.Convert.ToInt32(machine.FromNetMQ);
			}

			/// <summary>
			/// Final step. Marker -2 and SetResult complete the task with whichever record an
			/// earlier step put in result; branch 54 leaves without picking another state.
			/// </summary>
			private static void getSecurityEnabledApplicationData(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				machine.skn = -2;
				machine.sko.SetResult(result);
				branch = 54;
			}

			/// <summary>
			/// Main resume dispatch. Markers 0 to 3 map to steps 48 to 51, and every other value,
			/// including -1 on the first run, maps to 52. For example, marker 2 gives 50, and
			/// marker -1 passes the unsigned test, becomes 4, and gives 52.
			/// </summary>
			private static void XUtilsReturn(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				int num = currentState;
				num -= (num - 4) * global::System.Convert.ToInt32((uint)num > 3u);
				int num2 = num + 48;
				state = num2;
			}

			private static void getFullTrustAssembliesgetUseSalt(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				// Writes the record over the existing row. A completed update continues at 21, and
				// a pending one goes to 19 to suspend.
				global::System.Runtime.CompilerServices.TaskAwaiter<int> taskAwaiter = engine._database.UpdateAsync(machine.sytarexType).GetAwaiter();
				rowsAwaiter = taskAwaiter;
				int num = global::System.Convert.ToInt32(rowsAwaiter.IsCompleted) * 2 + 19;
				state = num;
			}

			private static void ContextStaticAttributegetSystemDirectory(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				// Requests the lock named SaveSYTAREX_Types, the same name the later steps pass to
				// UnlockDb. An already-completed lock task gives 1*2+3 = 5, and a pending one
				// gives 3, where the machine suspends at marker 0.
				global::System.Runtime.CompilerServices.TaskAwaiter taskAwaiter = engine.LockDb("SaveSYTAREX_Types").GetAwaiter();
				lockAwaiter = taskAwaiter;
				int num = global::System.Convert.ToInt32(lockAwaiter.IsCompleted) * 2 + 3;
				state = num;
			}

			private static void VersionResultUIFamilyCodePage(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				// Stores the verdict and then branches on origin. A save that did not come from
				// NetMQ gets 1*2+11 = 13, the same state the verdict check picks for a newer
				// record, so it bypasses that comparison. A NetMQ save goes to 11.
				global::PrinoVex.Database.Models.IsNewerRecordResponse response = newerAwaiter.GetResult();
				newerResponse = response;
				state = global::System.Convert.ToInt32(!machine.FromNetMQ) * 2 + 11;
			}

			/// <summary>
			/// NetMQ-sourced records go to step 28, and all others go to 27.
			/// </summary>
			private static void GetCallTypeCMSUSAGEPATTERNSCOPEMASK(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				state = 27 + global::System.Convert.ToInt32(machine.FromNetMQ);
			}

			/// <summary>
			/// Leaves through branch 59 to target 42, an exit that no other step in this machine
			/// uses.
			/// </summary>
			private static void MaxOpaqueLengthRed(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				branch = 59;
				target = 42;
			}

			private static void ViewgetEncodingName(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				// Resume step for a row-count await. It takes the awaiter back from sks, clears
				// the field, and sets marker -1 so the machine counts as running again. It then
				// follows the same unlock and rows == 1 test as the synchronous path.
				global::System.Runtime.CompilerServices.TaskAwaiter<int> taskAwaiter = machine.sks;
				rowsAwaiter = taskAwaiter;
				machine.sks = default(global::System.Runtime.CompilerServices.TaskAwaiter<int>);
				ref global::PrinoVex.Database.DatabaseEngine.boa machineRef = ref machine;
				int num = -1;
				int num2 = num;
				currentState = num2;
				machineRef.skn = num;
				// GetResult rethrows if the insert or update failed, so the lock release on the
				// following line is reached only on success.
				int count = rowsAwaiter.GetResult();
				rows = count;
				engine.UnlockDb("SaveSYTAREX_Types");
				int num3 = global::System.Convert.ToInt32(1 == rows) * 4 + 34;
				state = num3;
			}

			/// <summary>
			/// Logs the full record as JSON at information level before starting the insert. The
			/// outcome is the same 31 or 33 pair as the unlogged insert.
			/// </summary>
			private static void opLessThanJULIAN(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				global::Microsoft.Extensions.Logging.LoggerExtensions.LogInformation(engine._Log, "Inserting new SYTAREX Type: {json}", Newtonsoft.Json.JsonConvert.SerializeObject(machine.sytarexType));
				global::System.Runtime.CompilerServices.TaskAwaiter<int> taskAwaiter = engine._database.InsertAsync(machine.sytarexType).GetAwaiter();
				rowsAwaiter = taskAwaiter;
				int num = global::System.Convert.ToInt32(rowsAwaiter.IsCompleted) * 2 + 31;
				state = num;
			}

			private static void SpacingCombiningMarkIssuer(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				// Replaces the record's RowGuid with a freshly generated Guid, discarding whatever
				// value it had. The next state is 29 with information logging enabled or 30 with
				// it disabled.
				machine.sytarexType.RowGuid = global::System.Guid.NewGuid();
				state = 29 + global::System.Convert.ToInt32(!engine._Log.IsEnabled(global::Microsoft.Extensions.Logging.LogLevel.Information));
			}

			/// <summary>
			/// Makes the same 29 or 30 choice as the step above but leaves RowGuid untouched.
			/// </summary>
			private static void BigMulLevel(ref int state, ref int branch, ref int target, global::System.Exception caught, ref int currentState, ref global::PrinoVex.Database.DatabaseEngine engine, ref global::System.Runtime.CompilerServices.TaskAwaiter lockAwaiter, ref global::System.Runtime.CompilerServices.TaskAwaiter<global::PrinoVex.Database.Models.IsNewerRecordResponse> newerAwaiter, ref global::PrinoVex.Database.Models.IsNewerRecordResponse newerResponse, ref global::PrinoVex.Database.Models.SytarexTypes result, ref global::System.Runtime.CompilerServices.TaskAwaiter<int> rowsAwaiter, ref int rows, ref global::System.Exception exception, ref global::System.Exception fault, ref global::PrinoVex.Database.DatabaseEngine.boa machine)
			{
				state = 29 + global::System.Convert.ToInt32(!engine._Log.IsEnabled(global::Microsoft.Extensions.Logging.LogLevel.Information));
			}
		}
	}
}
