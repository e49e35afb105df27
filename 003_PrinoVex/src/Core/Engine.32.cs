/*
 * Runs two Engine async routines as state machines split into static step methods. Each step
 * receives the machine by reference plus shared locals, and reports where to continue by writing a
 * step index into a, or control codes into b and c. In bsy, the routine awaits the attendance
 * status type named "Aangemeld", then awaits the attendance records filed under that status's
 * RowGuid, and walks them with a List enumerator, awaiting Attendance and plain tasks along the
 * way. In bsx, the routine awaits a status type, branches on whether its RowGuid is Guid.Empty,
 * and branches on whether an awaited Attendance has a nonzero ID. Both keep a state of -1 while
 * running and -2 once finished; an awaiter is saved in a field before suspending, then taken back
 * and cleared on resume.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PrinoVex.Database.Models;

namespace PrinoVex.Core;

internal partial class Engine
{
	[StructLayout(LayoutKind.Auto)]
	private partial struct bsy : IAsyncStateMachine
	{
		/// <summary>
		/// Resume state: -1 while running, -2 once a result or exception is set, and a nonnegative
		/// value naming the await the machine is parked at. Steps copy it into e to choose where to
		/// continue.
		/// </summary>
		public int uaf;

		/// <summary>
		/// Builder that owns the returned Task. SetResult or SetException completes the caller's
		/// await, and AwaitUnsafeOnCompleted schedules the next resumption of this struct.
		/// </summary>
		public AsyncTaskMethodBuilder uag;

		public Engine uah;

		/// <summary>
		/// Holds the pending status-type awaiter while suspended at state 0; cleared on resume.
		/// </summary>
		private TaskAwaiter<AttendanceStatusType> uai;

		/// <summary>
		/// Holds the pending attendance-list awaiter; cleared on resume before the list is
		/// enumerated.
		/// </summary>
		private TaskAwaiter<List<Attendance>> uaj;

		/// <summary>
		/// Enumerator over the fetched attendance list. It lives in the struct so iteration
		/// survives suspensions, and it is disposed and reset to default when the loop ends.
		/// </summary>
		private List<Attendance>.Enumerator uak;

		private Attendance ual;

		private Attendance uam;

		/// <summary>
		/// Pending Attendance awaiter, cleared on resume.
		/// </summary>
		private TaskAwaiter<Attendance> uan;

		/// <summary>
		/// Pending non-generic awaiter, saved when suspending at state 4.
		/// </summary>
		private TaskAwaiter uao;

		private static nint[] NAMESoapAction;

		/// <summary>
		/// Resumes after the status-type await. It takes the awaiter back, marks the machine
		/// running, reads the status, and starts the query for attendance rows by that status's
		/// RowGuid.
		/// </summary>
		private static void OffsetAndRuleDMNd(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref AttendanceStatusType i, ref TaskAwaiter<List<Attendance>> k, ref List<Attendance> n, ref AttendanceStatusType p, ref TaskAwaiter<Attendance> q, ref TaskAwaiter s, ref Exception t, ref bsy u)
		{
			TaskAwaiter<AttendanceStatusType> result = u.uai;
			g = result;
			u.uai = default(TaskAwaiter<AttendanceStatusType>);
			int num2 = -1;
			int num = num2;
			e = num;
			u.uaf = num2;
			AttendanceStatusType result2 = g.GetResult();
			i = result2;
			TaskAwaiter<List<Attendance>> awaiter = App.Engine.Database.GetAttendanceDataByStatus(i.RowGuid).GetAwaiter();
			k = awaiter;
			// Next step is 6 + 2 × completed: 6 when the query is still pending (suspend), and 8
			// when it already finished (read the result now).
			int num5 = (k.IsCompleted ? 1 : 0);
			int num4 = 2 * num5;
			int num3 = 6 + num4;
			a = num3;
		}

		/// <summary>
		/// Hands the boxed machine to the builder so later continuations run against that copy; b =
		/// 0 sends control on.
		/// </summary>
		private static void addCancelKeyPressIEquatable(ref int a, ref int b, ref int c, ref bsy d, IAsyncStateMachine e)
		{
			d.uag.SetStateMachine(e);
			b = 0;
		}

		/// <summary>
		/// Normal completion: the machine is marked finished (-2) and SetResult completes the task
		/// before b = 43 leaves.
		/// </summary>
		private static void getCultureTypesIsMailNewsSave(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref AttendanceStatusType i, ref TaskAwaiter<List<Attendance>> k, ref List<Attendance> n, ref AttendanceStatusType p, ref TaskAwaiter<Attendance> q, ref TaskAwaiter s, ref Exception t, ref bsy u)
		{
			u.uaf = -2;
			u.uag.SetResult();
			b = 43;
		}

		/// <summary>
		/// Advances the attendance enumerator. The value a = 25 - 13 × moved gives 12 when another
		/// record is available, and 25 once the list is exhausted.
		/// </summary>
		private static void FlushAsyncInternaldsetVariantType(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref AttendanceStatusType i, ref TaskAwaiter<List<Attendance>> k, ref List<Attendance> n, ref AttendanceStatusType p, ref TaskAwaiter<Attendance> q, ref TaskAwaiter s, ref Exception t, ref bsy u)
		{
			int num2 = (u.uak.MoveNext() ? 1 : 0);
			int num = -13 * num2;
			int num3 = 25 + num;
			a = num3;
		}

		/// <summary>
		/// Separates running from resuming. With e &lt; 0 the sum is 0 + 27 = 27; with e ≥ 0 it is
		/// -(-1) + 27 = 28. For example, e = 4 gives 28.
		/// </summary>
		private static void ConvertToUtfLastCalledMethodClass(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref AttendanceStatusType i, ref TaskAwaiter<List<Attendance>> k, ref List<Attendance> n, ref AttendanceStatusType p, ref TaskAwaiter<Attendance> q, ref TaskAwaiter s, ref Exception t, ref bsy u)
		{
			int num2 = ((e < 0) ? 1 : 0);
			int num = -1 + num2;
			int num3 = (-1 * num) * 1 + 27;
			a = num3;
		}

		/// <summary>
		/// Resumes after the plain-task await at state 4. GetResult rethrows any fault from that
		/// task into the failure path; otherwise b = 48, c = 31 pass control on.
		/// </summary>
		private static void PackageSimpleNamegetInnerExceptions(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref AttendanceStatusType i, ref TaskAwaiter<List<Attendance>> k, ref List<Attendance> n, ref AttendanceStatusType p, ref TaskAwaiter<Attendance> q, ref TaskAwaiter s, ref Exception t, ref bsy u)
		{
			TaskAwaiter result = u.uao;
			s = result;
			u.uao = default(TaskAwaiter);
			int num2 = -1;
			int num = num2;
			e = num;
			u.uaf = num2;
			s.GetResult();
			b = 48;
			c = 31;
		}

		/// <summary>
		/// Resumes the Attendance await. The next step is 19 when the returned record's ID is 0,
		/// and 23 when it has a nonzero ID.
		/// </summary>
		private static void INVOKEPROPERTYPUTExchangeAuthority(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref AttendanceStatusType i, ref TaskAwaiter<List<Attendance>> k, ref List<Attendance> n, ref AttendanceStatusType p, ref TaskAwaiter<Attendance> q, ref TaskAwaiter s, ref Exception t, ref bsy u)
		{
			TaskAwaiter<Attendance> result = u.uan;
			q = result;
			u.uan = default(TaskAwaiter<Attendance>);
			int num2 = -1;
			int num = num2;
			e = num;
			u.uaf = num2;
			int num4 = ((q.GetResult().ID == 0) ? 0 : 1);
			int num3 = 4 * num4;
			int num5 = 19 + num3;
			a = num5;
		}

		/// <summary>
		/// Failure path: takes the caught exception d, marks the machine finished (-2), and faults
		/// the task through SetException rather than throwing to the caller.
		/// </summary>
		private static void APPXFLAGSAPPXNGENStaticIndexRangePartitionForArray(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref AttendanceStatusType i, ref TaskAwaiter<List<Attendance>> k, ref List<Attendance> n, ref AttendanceStatusType p, ref TaskAwaiter<Attendance> q, ref TaskAwaiter s, ref Exception t, ref bsy u)
		{
			Exception exception = d;
			t = exception;
			u.uaf = -2;
			u.uag.SetException(t);
			b = 48;
			c = 32;
		}

		private static void ConstrainedApplicationPathLock(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref AttendanceStatusType i, ref TaskAwaiter<List<Attendance>> k, ref List<Attendance> n, ref AttendanceStatusType p, ref TaskAwaiter<Attendance> q, ref TaskAwaiter s, ref Exception t, ref bsy u)
		{
			a = 24;
		}

		/// <summary>
		/// Suspends at await 4: the state and e become 4, and the awaiter is saved in uao so the
		/// resume step can read it back. Only then does the builder register this struct as the
		/// continuation.
		/// </summary>
		private static void WaitHandleCannotBeOpenedExceptionsetNumberFormat(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref AttendanceStatusType i, ref TaskAwaiter<List<Attendance>> k, ref List<Attendance> n, ref AttendanceStatusType p, ref TaskAwaiter<Attendance> q, ref TaskAwaiter s, ref Exception t, ref bsy u)
		{
			int num3 = 4;
			int num = num3;
			e = num;
			u.uaf = num3;
			u.uao = s;
			u.uag.AwaitUnsafeOnCompleted(ref s, ref u);
			b = 48;
			c = 32;
		}

		/// <summary>
		/// Suspends at await 0 on the status-type lookup. Here e ends as 0, because -0 + -0 is 0,
		/// and the awaiter is saved in uai before the continuation is registered.
		/// </summary>
		private static void SetProfileRootReadAttributes(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref AttendanceStatusType i, ref TaskAwaiter<List<Attendance>> k, ref List<Attendance> n, ref AttendanceStatusType p, ref TaskAwaiter<Attendance> q, ref TaskAwaiter s, ref Exception t, ref bsy u)
		{
			int num3 = 0;
			int num2 = -num3;
			int num = -num3 + num2;
			e = num;
			u.uaf = num3;
			u.uai = g;
			u.uag.AwaitUnsafeOnCompleted(ref g, ref u);
			b = 48;
			c = 32;
		}

		private static void DeliverClientContextToServerContextCMSASSEMBLYREFERENCEDEPENDENTASSEMBLYFLAGOPTIONAL(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref AttendanceStatusType i, ref TaskAwaiter<List<Attendance>> k, ref List<Attendance> n, ref AttendanceStatusType p, ref TaskAwaiter<Attendance> q, ref TaskAwaiter s, ref Exception t, ref bsy u)
		{
			a = 10;
		}

		/// <summary>
		/// Clears the enumerator field after the loop, so the struct holds no stale enumerator.
		/// </summary>
		private static void ToTupleautoFlush(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref AttendanceStatusType i, ref TaskAwaiter<List<Attendance>> k, ref List<Attendance> n, ref AttendanceStatusType p, ref TaskAwaiter<Attendance> q, ref TaskAwaiter s, ref Exception t, ref bsy u)
		{
			u.uak = default(List<Attendance>.Enumerator);
			b = 48;
			c = 31;
		}

		/// <summary>
		/// Starts the status-type lookup by the literal name "Aangemeld" and picks the next step as
		/// 3 + 2 × completed: 3 to suspend, or 5 to read the result directly.
		/// </summary>
		private static void getTicksgetIsLcid(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref AttendanceStatusType i, ref TaskAwaiter<List<Attendance>> k, ref List<Attendance> n, ref AttendanceStatusType p, ref TaskAwaiter<Attendance> q, ref TaskAwaiter s, ref Exception t, ref bsy u)
		{
			g = App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld").GetAwaiter();
			int num5 = (g.IsCompleted ? 1 : 0);
			int num4 = 2 * num5;
			int num3 = 3 + num4;
			a = num3;
		}

		/// <summary>
		/// Disposes the list enumerator before control moves on with b = 44.
		/// </summary>
		private static void SetMethodObjectNullMultiple(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref AttendanceStatusType i, ref TaskAwaiter<List<Attendance>> k, ref List<Attendance> n, ref AttendanceStatusType p, ref TaskAwaiter<Attendance> q, ref TaskAwaiter s, ref Exception t, ref bsy u)
		{
			u.uak.Dispose();
			b = 44;
		}

		private static void VARCONSTDetail(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref AttendanceStatusType i, ref TaskAwaiter<List<Attendance>> k, ref List<Attendance> n, ref AttendanceStatusType p, ref TaskAwaiter<Attendance> q, ref TaskAwaiter s, ref Exception t, ref bsy u)
		{
			b = 44;
		}

		/// <summary>
		/// Maps the saved state onto the steps for awaits inside the enumeration. num2 = e - 2
		/// stays in 0..2 for e = 2, 3 or 4, and the unsigned test turns any other value into 3. So
		/// e = 4 gives 41, while e = -1 gives num2 = -3, which is replaced by 3, giving 42.
		/// </summary>
		private static void VTDECIMALRawAcl(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref AttendanceStatusType i, ref TaskAwaiter<List<Attendance>> k, ref List<Attendance> n, ref AttendanceStatusType p, ref TaskAwaiter<Attendance> q, ref TaskAwaiter s, ref Exception t, ref bsy u)
		{
			int num2 = e - 2;
			num2 -= (num2 - 3) * ((uint)num2 > 2u ? 1 : 0);
			int num = 39 + num2;
			a = num;
		}

		private static void AddHoursIRemotingTypeInfo(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref AttendanceStatusType i, ref TaskAwaiter<List<Attendance>> k, ref List<Attendance> n, ref AttendanceStatusType p, ref TaskAwaiter<Attendance> q, ref TaskAwaiter s, ref Exception t, ref bsy u)
		{
			b = 43;
		}

		/// <summary>
		/// Resumes the list await: it stores the returned list in n, starts enumerating it into
		/// uak, then continues at step 10.
		/// </summary>
		private static void AppendAllLinesFormatter(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref AttendanceStatusType i, ref TaskAwaiter<List<Attendance>> k, ref List<Attendance> n, ref AttendanceStatusType p, ref TaskAwaiter<Attendance> q, ref TaskAwaiter s, ref Exception t, ref bsy u)
		{
			TaskAwaiter<List<Attendance>> result = u.uaj;
			k = result;
			u.uaj = default(TaskAwaiter<List<Attendance>>);
			int num2 = -1;
			int num = num2;
			e = num;
			u.uaf = num2;
			n = k.GetResult();
			u.uak = n.GetEnumerator();
			a = 10;
		}
	}

	private partial struct bsx : IAsyncStateMachine
	{
		/// <summary>
		/// Resumes after the plain-task await in bsx; GetResult rethrows any fault, otherwise b =
		/// 40, c = 28 pass control on.
		/// </summary>
		private static void ToBaseCharArrayIsComObject(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref Guid i, ref DateTime k, ref TaskAwaiter<Attendance> n, ref Attendance p, ref AttendanceStatusType q, ref TaskAwaiter s, ref Exception t, ref bsx u)
		{
			TaskAwaiter result = u.uae;
			s = result;
			u.uae = default(TaskAwaiter);
			int num2 = -1;
			int num = num2;
			e = num;
			u.tzx = num2;
			s.GetResult();
			b = 40;
			c = 28;
		}

		/// <summary>
		/// Reads a status type whose await finished synchronously and branches on its RowGuid: step
		/// 7 for Guid.Empty, step 8 for any other value.
		/// </summary>
		private static void TYPEFLAGFRESTRICTEDAboveNormal(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref Guid i, ref DateTime k, ref TaskAwaiter<Attendance> n, ref Attendance p, ref AttendanceStatusType q, ref TaskAwaiter s, ref Exception t, ref bsx u)
		{
			Guid rowGuid = g.GetResult().RowGuid;
			i = rowGuid;
			int num = ((Guid.Empty == i) ? 0 : 1) * 1;
			int num2 = 7 + num;
			a = num2;
		}

		/// <summary>
		/// Resumes the Attendance await in bsx. The next step is 21 for ID 0 and 25 for a nonzero
		/// ID.
		/// </summary>
		private static void InvalidOperationEnumFailedVersionWaitingForChildrenToComplete(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref Guid i, ref DateTime k, ref TaskAwaiter<Attendance> n, ref Attendance p, ref AttendanceStatusType q, ref TaskAwaiter s, ref Exception t, ref bsx u)
		{
			TaskAwaiter<Attendance> result = u.uac;
			n = result;
			u.uac = default(TaskAwaiter<Attendance>);
			int num = -1;
			int num2 = -1;
			e = num2;
			u.tzx = num;
			int num4 = ((n.GetResult().ID == 0) ? 0 : 1);
			int num3 = 4 * num4;
			int num5 = 21 + num3;
			a = num5;
		}

		/// <summary>
		/// Same RowGuid branch as the synchronous case (7 for Guid.Empty, 8 otherwise), but it
		/// first restores and clears the awaiter saved in uab and marks the machine running.
		/// </summary>
		private static void DYStartNew(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref Guid i, ref DateTime k, ref TaskAwaiter<Attendance> n, ref Attendance p, ref AttendanceStatusType q, ref TaskAwaiter s, ref Exception t, ref bsx u)
		{
			TaskAwaiter<AttendanceStatusType> result = u.uab;
			g = result;
			u.uab = default(TaskAwaiter<AttendanceStatusType>);
			int num2 = -1;
			int num = num2;
			e = num;
			u.tzx = num2;
			Guid rowGuid = g.GetResult().RowGuid;
			i = rowGuid;
			int num4 = ((Guid.Empty == i) ? 0 : 1);
			int num3 = 1 * num4;
			int num5 = 7 + num3;
			a = num5;
		}

		/// <summary>
		/// Suspends at await 0 on the status-type lookup, saving the awaiter in uab so the resume
		/// step can finish it.
		/// </summary>
		private static void LUNARETOKORgetCurrentUICulture(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref Guid i, ref DateTime k, ref TaskAwaiter<Attendance> n, ref Attendance p, ref AttendanceStatusType q, ref TaskAwaiter s, ref Exception t, ref bsx u)
		{
			int num3 = 0;
			int num2 = -num3;
			int num = -num3 + num2;
			e = num;
			u.tzx = num3;
			u.uab = g;
			u.tzy.AwaitUnsafeOnCompleted(ref g, ref u);
			b = 40;
			c = 29;
		}

		/// <summary>
		/// Faults the bsx task with the caught exception after marking the machine finished (-2).
		/// </summary>
		private static void getPackingSizeIBuiltInPermission(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref Guid i, ref DateTime k, ref TaskAwaiter<Attendance> n, ref Attendance p, ref AttendanceStatusType q, ref TaskAwaiter s, ref Exception t, ref bsx u)
		{
			Exception exception = d;
			t = exception;
			u.tzx = -2;
			u.tzy.SetException(t);
			b = 40;
			c = 29;
		}

		/// <summary>
		/// Entry step: copies the resume state into e and the owning Engine from tzz into f, then
		/// goes to step 1.
		/// </summary>
		private static void NullableMarshalerSecurityAttribute(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref Guid i, ref DateTime k, ref TaskAwaiter<Attendance> n, ref Attendance p, ref AttendanceStatusType q, ref TaskAwaiter s, ref Exception t, ref bsx u)
		{
			int num = u.tzx;
			e = num;
			f = u.tzz;
			a = 1;
		}

		private static void setClaimsPrincipalSelectorSecurityTreatAsSafeAttribute(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref Guid i, ref DateTime k, ref TaskAwaiter<Attendance> n, ref Attendance p, ref AttendanceStatusType q, ref TaskAwaiter s, ref Exception t, ref bsx u)
		{
			b = 40;
			c = 28;
		}

		private static void UnkopGreaterThan(ref int a, ref int b, ref int c, Exception d, ref int e, ref Engine f, ref TaskAwaiter<AttendanceStatusType> g, ref Guid i, ref DateTime k, ref TaskAwaiter<Attendance> n, ref Attendance p, ref AttendanceStatusType q, ref TaskAwaiter s, ref Exception t, ref bsx u)
		{
			b = 40;
			c = 28;
		}

		/// <summary>
		/// Static constructor; it calls AddValueGetColumnNumber once, when the bsx type is
		/// initialized.
		/// </summary>
		static bsx()
		{
			AddValueGetColumnNumber();
		}
	}
}
