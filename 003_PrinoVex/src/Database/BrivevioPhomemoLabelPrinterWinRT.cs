/*
 * Walks a list of members asynchronously as a set of static blocks. The blocks share every local
 * by reference and choose what runs next through nextBlock, with leaveBlock and resumeBlock
 * marking exits. For each ShooterDataModel taken from the enumerator in machine.rzm, a block wraps
 * the member in a new avv holder and queries SalesDataHistory rows whose MemberRowGuid matches the
 * member's RowGuid and whose LineItemName contains "Competitie starten". Other blocks walk the
 * returned list, test Registered_For_SYTAREX and await SaveMember(item, false). Pending awaiters
 * are parked in machine.rzn and machine.rzo and the resume point in machine.rzh, and errors reach
 * the builder in machine.rzi through SetException.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using PrinoVex.Database.Models;

namespace PrinoVex.Database {
public partial class DatabaseEngine : IDisposable {
private partial struct bma : IAsyncStateMachine {
/// <summary>
/// Runs once the sales query has finished without suspending. salesEnumerator is a ref local
/// because List&lt;T&gt;.Enumerator is a struct: a copy would lose its position, so later MoveNext
/// calls must act on this same storage.
/// </summary>
private static void ISOCurrencySymbolTotalSeconds(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
List<SalesDataHistory>.Enumerator enumerator = salesAwaiter.GetResult().GetEnumerator();
salesEnumerator = enumerator;
nextBlock = 15;
}
private static void getCryptoKeySecurityResourceTypeIdStringSize(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
// Exits through target 43, the same exit the block that disposes the members enumerator takes.
leaveBlock = 43;
}
private static void NTAccountModuleHandle(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
// Starts SaveMember for the current member with false as the second argument and no log line. The
// ShooterDataModel result is fetched later only so GetResult can rethrow a failed save.
TaskAwaiter<ShooterDataModel> awaiter = engine.SaveMember(machine.rzk.item, false).GetAwaiter();
saveAwaiter = awaiter;
// The jump depends on whether the save has already completed: completed gives 1*2+27 = 29, and
// still pending gives 27.
int next = (saveAwaiter.IsCompleted ? 1 : 0) * 2 + 27;
nextBlock = next;
}
private static void SetFaultWaitOrTimerCallback(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
// Only state 2, the value stored while a save is pending, gives 1*18+10 = 28. Any other state,
// such as -1 while running, gives 10.
int next = (state == 2 ? 1 : 0) * 18 + 10;
nextBlock = next;
}
/// <summary>
/// Suspends on a pending save. The state 2 is written to both the local and machine.rzh before the
/// continuation is registered. This order matters because the continuation can run on another
/// thread at once, and a resumed run that read the old state would take the wrong path.
/// </summary>
private static void MetadataSectionMvidValueSizegetUrlValue(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
ref bma self = ref machine;
int awaitState = 2;
int current = awaitState;
state = current;
self.rzh = awaitState;
// Parks the awaiter in the machine so the resume path can reload it after the continuation fires.
// The awaiter is a struct, so the local copy is lost once this run returns.
machine.rzo = saveAwaiter;
// Registers this machine as the continuation of the save task through the builder. The leave and
// resume targets set next make the current run return without running further blocks.
machine.rzi.AwaitUnsafeOnCompleted<TaskAwaiter<ShooterDataModel>, bma>(ref saveAwaiter, ref machine);
leaveBlock = 44;
resumeBlock = 39;
}
private static void CMSASSEMBLYREFERENCEFLAGFOLLOWNoUserOverride(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
int flag;
if (state != 0) flag = 0; else {
flag = 1;
}
// State 0 gives 1*3+2 = 5, and any other state gives 2.
int next = flag * 3 + 2;
nextBlock = next;
}
private static void getRNGCPlusPlus(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
// Advances the members enumerator in machine.rzm. Another member gives 1*-21+32 = 11, and an
// exhausted list gives 32.
int next = (machine.rzm.MoveNext() ? 1 : 0) * -21 + 32;
nextBlock = next;
}
private static void AppDomainManagerInitializationOptionsFilterTasksFromWorkItemsd(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
nextBlock = 8;
}
private static void KeyStoreFormatWithParameter(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
leaveBlock = 41;
}
private static void PurgeAccessControlNewarr(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
leaveBlock = 44;
resumeBlock = 36;
}
private static void ISCIIDecoderPopulateObjectMembers(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
int flag;
// Reads the flag from the member held in the avv holder, not from a local, so the value is the one
// captured for this iteration.
if (machine.rzk.item.Registered_For_SYTAREX) flag = 0; else {
flag = 1;
}
// The Registered_For_SYTAREX flag picks the next block. Already set gives flag 0 and block 24. Not set
// gives block 30.
int next = flag * 6 + 24;
nextBlock = next;
}
private static void TryDequeueIfISTOREENUMASSEMBLIESFLAGFORCELIBRARYSEMANTICS(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
// Creates a fresh holder for every member. The query expression below embeds the holder as a
// constant and reads item through it, so each query compares against the member current when it
// was built.
machine.rzk = new avv();
machine.rzk.item = machine.rzm.Current;
// Reads the SalesDataHistory table from the engine's _database connection.
SQLite.AsyncTableQuery<SalesDataHistory> table = engine._database.Table<SalesDataHistory>();
ParameterExpression itemParameter = System.Linq.Expressions.Expression.Parameter(typeof(SalesDataHistory), "i");
parameter = itemParameter;
// Builds by hand the predicate i => i.MemberRowGuid == holder.item.RowGuid &&
// i.LineItemName.Contains("Competitie starten"). Guid equality goes through op_Equality and the
// text test through string.Contains(string). ToListAsync then runs the query and gathers the
// matching rows into a list.
TaskAwaiter<List<SalesDataHistory>> awaiter = table.Where(System.Linq.Expressions.Expression.Lambda<Func<SalesDataHistory, bool>>((System.Linq.Expressions.Expression)System.Linq.Expressions.Expression.AndAlso((System.Linq.Expressions.Expression)System.Linq.Expressions.Expression.Equal((System.Linq.Expressions.Expression)System.Linq.Expressions.Expression.Property((System.Linq.Expressions.Expression)itemParameter, typeof(SalesDataHistory).GetMethod("get_MemberRowGuid", new Type[] {})), (System.Linq.Expressions.Expression)System.Linq.Expressions.Expression.Property((System.Linq.Expressions.Expression)System.Linq.Expressions.Expression.Field((System.Linq.Expressions.Expression)System.Linq.Expressions.Expression.Constant(machine.rzk, typeof(avv)), typeof(avv).GetField("item")), typeof(BaseModelOld).GetMethod("get_RowGuid", new Type[] {})), false, typeof(Guid).GetMethod("op_Equality", new Type[] {typeof(Guid), typeof(Guid)})), (System.Linq.Expressions.Expression)System.Linq.Expressions.Expression.Call((System.Linq.Expressions.Expression)System.Linq.Expressions.Expression.Property((System.Linq.Expressions.Expression)itemParameter, typeof(SalesDataHistory).GetMethod("get_LineItemName", new Type[] {})), typeof(string).GetMethod("Contains", new Type[] {typeof(string)}), new System.Linq.Expressions.Expression[]{System.Linq.Expressions.Expression.Constant((object)"Competitie starten", typeof(string))})), new System.Linq.Expressions.ParameterExpression[]{itemParameter})).ToListAsync().GetAwaiter();
salesAwaiter = awaiter;
// A result that is already available gives 1*2+12 = 14, and a pending query gives 12.
int next = (salesAwaiter.IsCompleted ? 1 : 0) * 2 + 12;
nextBlock = next;
}
private static void AddInterfaceImplementationgetDaylightTransitionStart(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
int current = machine.rzh;
state = current;
DatabaseEngine owner = machine.rzj;
engine = owner;
nextBlock = 1;
}
private static void getSystemDirectoryRemoveChild(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
// Handler path: stores the exception in caught for the blocks that follow.
Exception exception = error;
caught = exception;
// Sets the stored state to -2 so the machine is marked finished before the task is faulted. The
// exception is then handed to the builder, which faults the task the caller awaits.
machine.rzh = -2;
machine.rzi.SetException(caught);
leaveBlock = 44;
resumeBlock = 39;
}
private static void GCSettingsXmlNsForClrTypeWithNsAndAssembly(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
// Advances the sales enumerator. Another row gives 1*-3+19 = 16, and the end of the list gives 19.
// The shown loop step reads no field of the current row.
int next = (salesEnumerator.MoveNext() ? 1 : 0) * -3 + 19;
nextBlock = next;
}
private static void IsControlSetFault(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
// Logs the member's Lid_NR through the {lid_nr} placeholder, then starts the same SaveMember(item,
// false) call as the branch without logging.
engine._Log.LogInformation("Member {lid_nr} is registered for SYTAREX  this year.", machine.rzk.item.Lid_NR);
TaskAwaiter<ShooterDataModel> awaiter = engine.SaveMember(machine.rzk.item, false).GetAwaiter();
saveAwaiter = awaiter;
// Same jump rule as the other save: completed gives 29, and pending gives 27.
int next = (saveAwaiter.IsCompleted ? 1 : 0) * 2 + 27;
nextBlock = next;
}
private static void SequentialScanStringArray(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
leaveBlock = 44;
resumeBlock = 23;
}
private static void setEnvoyInfoZoneIdentityPermissionAttribute(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
// The unsigned cast folds two range checks into one: (uint)(state - 1) > 1 is false only for state
// 1 or 2. Those two states give (0-1)*-1*4+3 = 7. Any other state gives 3, including 0, which
// wraps to a huge unsigned value, and -1, which becomes uint -2.
int next = (((uint)(state - 1) > 1u ? 1 : 0) + -1) * -1 * 4 + 3;
nextBlock = next;
}
private static void getIsNumericScalarWarning(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
// Resets machine.rzm to its default after the loop has ended, so the machine no longer refers to
// the members list.
machine.rzm = default(List<ShooterDataModel>.Enumerator);
leaveBlock = 44;
resumeBlock = 38;
}
/// <summary>
/// Resume path after a save completes.
/// </summary>
private static void getShortDatePatternSafeHandleMinusOneIsInvalid(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
TaskAwaiter<ShooterDataModel> awaiter = machine.rzo;
saveAwaiter = awaiter;
// Clears the parked awaiter, then sets state -1 so any further run knows the machine is active
// again.
machine.rzo = default(TaskAwaiter<ShooterDataModel>);
ref bma self = ref machine;
int runningState = -1;
int current = runningState;
state = current;
self.rzh = runningState;
// GetResult rethrows any exception from SaveMember, which sends control to the handler path
// instead of moving on to the next member.
saveAwaiter.GetResult();
// Drops the holder for the finished member, then advances the members enumerator with the same
// 11/32 rule used elsewhere.
machine.rzk = null;
int next = (machine.rzm.MoveNext() ? 1 : 0) * -21 + 32;
nextBlock = next;
}
private static void getAsyncDelegateRefFlags(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
// Ends a member's iteration without a save to wait for: releases the holder and advances to the
// next member, giving 11 or 32.
machine.rzk = null;
int next = (machine.rzm.MoveNext() ? 1 : 0) * -21 + 32;
nextBlock = next;
}
private static void NoCurrentDateDefaultGetHashFromAssemblyFileW(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
// A negative state, meaning the run was not resumed from a suspended await, gives 21. Zero or
// above gives (0-1)*-1+21 = 22.
int next = ((state < 0 ? 1 : 0) + -1) * -1 * 1 + 21;
nextBlock = next;
}
private static void SyncRootSetSource(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
// Disposes the members enumerator before leaving through target 43. A dispose here runs only on a
// path that really leaves the loop.
machine.rzm.Dispose();
leaveBlock = 43;
}
private static void CallConvThiscallGetShortestDayName(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
// A negative state gives 34, and zero or above gives 35, following the same pattern as the other
// state test.
int next = ((state < 0 ? 1 : 0) + -1) * -1 * 1 + 34;
nextBlock = next;
}
/// <summary>
/// Resume path after the sales query completes.
/// </summary>
private static void InterfaceMarshalerFileSecurityStateAccess(ref int nextBlock, ref int leaveBlock, ref int resumeBlock, Exception error, ref int state, ref DatabaseEngine engine, ref TaskAwaiter<List<ShooterDataModel>> membersAwaiter, ref List<ShooterDataModel> members, ref ParameterExpression parameter, ref TaskAwaiter<List<SalesDataHistory>> salesAwaiter, ref List<SalesDataHistory>.Enumerator salesEnumerator, ref DateTime now, ref TaskAwaiter<ShooterDataModel> saveAwaiter, ref Exception caught, ref bma machine) {
TaskAwaiter<List<SalesDataHistory>> awaiter = machine.rzn;
salesAwaiter = awaiter;
// Clears the parked awaiter in machine.rzn and sets state -1, in the same order as the save resume
// path.
machine.rzn = default(TaskAwaiter<List<SalesDataHistory>>);
ref bma self = ref machine;
int runningState = -1;
int current = runningState;
state = current;
self.rzh = runningState;
// GetResult returns the row list, or rethrows a query failure into the handler path. The
// enumerator is then stored by ref for the MoveNext loop, and control goes to 15 just as on the
// path that did not suspend.
List<SalesDataHistory>.Enumerator enumerator = salesAwaiter.GetResult().GetEnumerator();
salesEnumerator = enumerator;
nextBlock = 15;
}
}
}
}
