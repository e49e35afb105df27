/*
 * Runs one asynchronous database routine of DatabaseEngine in small steps of the state machine
 * blk. Each static method is one step, receives the routine's locals by reference, and most write
 * the number of the next step into a. A step that starts a query tests IsCompleted and picks
 * between two step numbers two apart: the higher one continues at once, and the lower one
 * suspends. A suspending step records an await id in e and db.rve, parks the awaiter in a field of
 * db and registers db with the builder rvf. The matching resume step reads that awaiter back,
 * clears the field, sets the id to -1 and calls GetResult. Along the way the routine loads the
 * SytarexTypes and SytarexResults tables, looks up calibers by name, and writes a card's RowGuid
 * into the record in db.rvt before saving it.
 */
using SQLite;
using PrinoVex.Database.Models;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        private partial struct blk : IAsyncStateMachine
        {
            /// <summary>
            /// Sets only b, to 129, and leaves a and every other argument untouched; mnameEventTags
            /// does exactly the same.
            /// </summary>
            private static void SoapYearMonthgetLargeObjectHeapCompactionMode(ref int a, ref int b, ref int c, Exception d, ref int e, ref DatabaseEngine f, ref TaskAwaiter<int> g, ref bool i, ref TaskAwaiter<List<SytarexTypes>> k, ref List<SytarexTypes> n, ref TaskAwaiter<List<SytarexResults>> p, ref List<SytarexResults> q, ref List<SytarexResults> s, ref List<SytarexResults> t, ref ParameterExpression u, ref TaskAwaiter<List<Caliber>> v, ref List<Caliber> w, ref TaskAwaiter<SytarexCards> x, ref SytarexCards y, ref DateTime @as, ref Exception by, ref DatabaseEngine.blk db)
            {
                b = 129;
            }
            private static void InvalidHandleFromId(ref int a, ref int b, ref int c, Exception d, ref int e, ref DatabaseEngine f, ref TaskAwaiter<int> g, ref bool i, ref TaskAwaiter<List<SytarexTypes>> k, ref List<SytarexTypes> n, ref TaskAwaiter<List<SytarexResults>> p, ref List<SytarexResults> q, ref List<SytarexResults> s, ref List<SytarexResults> t, ref ParameterExpression u, ref TaskAwaiter<List<Caliber>> v, ref List<Caliber> w, ref TaskAwaiter<SytarexCards> x, ref SytarexCards y, ref DateTime @as, ref Exception by, ref DatabaseEngine.blk db)
            {
                // The filter is built by hand as an expression tree, i => i.Name == "9 mm", so
                // that the SQLite table query can turn it into a WHERE clause rather than
                // filtering in memory.
                AsyncTableQuery<Caliber> @if = f._database.Table<Caliber>();
                // The parameter is kept in u because the lambda below must reference the same
                // ParameterExpression instance it declares.
                ParameterExpression @do = Expression.Parameter(typeof(Caliber), "i");
                u = @do;
                // Expression.Property is given the getter MethodInfo, which yields the same
                // property access as naming Name directly.
                TaskAwaiter<List<Caliber>> dt = @if.Where(Expression.Lambda<Func<Caliber, bool>>((Expression)Expression.Equal((Expression)Expression.Property((Expression)u, typeof(Caliber).GetMethod("get_Name", new Type[] { })), (Expression)Expression.Constant((object)"9 mm", typeof(string))), new ParameterExpression[]{u})).ToListAsync().GetAwaiter();
                v = dt;
                // A finished query gives 1*2+32 = 34, which continues without waiting; an
                // unfinished one gives 32, which suspends.
                int id = (v.IsCompleted ? 1 : 0) * 2 + 32;
                a = id;
            }
            private static void RuntimeInformationISponsor(ref int a, ref int b, ref int c, Exception d, ref int e, ref DatabaseEngine f, ref TaskAwaiter<int> g, ref bool i, ref TaskAwaiter<List<SytarexTypes>> k, ref List<SytarexTypes> n, ref TaskAwaiter<List<SytarexResults>> p, ref List<SytarexResults> q, ref List<SytarexResults> s, ref List<SytarexResults> t, ref ParameterExpression u, ref TaskAwaiter<List<Caliber>> v, ref List<Caliber> w, ref TaskAwaiter<SytarexCards> x, ref SytarexCards y, ref DateTime @as, ref Exception by, ref DatabaseEngine.blk db)
            {
                // Same lookup as InvalidHandleFromId, but for the name ".22 LR", with its own step
                // numbers.
                AsyncTableQuery<Caliber> @if = f._database.Table<Caliber>();
                ParameterExpression @do = Expression.Parameter(typeof(Caliber), "i");
                u = @do;
                TaskAwaiter<List<Caliber>> dt = @if.Where(Expression.Lambda<Func<Caliber, bool>>((Expression)Expression.Equal((Expression)Expression.Property((Expression)u, typeof(Caliber).GetMethod("get_Name", new Type[] { })), (Expression)Expression.Constant((object)".22 LR", typeof(string))), new ParameterExpression[]{u})).ToListAsync().GetAwaiter();
                v = dt;
                // Finished gives 44 and unfinished gives 42.
                int id = (v.IsCompleted ? 1 : 0) * 2 + 42;
                a = id;
            }
            private static void getDeclaredMembersSetAt(ref int a, ref int b, ref int c, Exception d, ref int e, ref DatabaseEngine f, ref TaskAwaiter<int> g, ref bool i, ref TaskAwaiter<List<SytarexTypes>> k, ref List<SytarexTypes> n, ref TaskAwaiter<List<SytarexResults>> p, ref List<SytarexResults> q, ref List<SytarexResults> s, ref List<SytarexResults> t, ref ParameterExpression u, ref TaskAwaiter<List<Caliber>> v, ref List<Caliber> w, ref TaskAwaiter<SytarexCards> x, ref SytarexCards y, ref DateTime @as, ref Exception by, ref DatabaseEngine.blk db)
            {
                // The ref alias and db are the same struct, so writing rve through one is seen
                // through the other.
                ref DatabaseEngine.blk dt = ref db;
                // Await id 12 marks a suspension on an int awaiter; WriteIntPtrlpstrSchema is the
                // step that takes that awaiter back out of rvm.
                int id = 12;
                int @do = id;
                e = @do;
                dt.rve = id;
                // The awaiter is copied into rvm before registration, because the locals do not
                // survive the suspension and the resume step reads it from this field.
                db.rvm = g;
                db.rvf.AwaitUnsafeOnCompleted<TaskAwaiter<int>, DatabaseEngine.blk>(ref g, ref db);
                // Every suspending step in this file sets this same b and c pair after registering
                // with rvf.
                b = 126;
                c = 96;
            }
            private static void tdescEndOfStreamException(ref int a, ref int b, ref int c, Exception d, ref int e, ref DatabaseEngine f, ref TaskAwaiter<int> g, ref bool i, ref TaskAwaiter<List<SytarexTypes>> k, ref List<SytarexTypes> n, ref TaskAwaiter<List<SytarexResults>> p, ref List<SytarexResults> q, ref List<SytarexResults> s, ref List<SytarexResults> t, ref ParameterExpression u, ref TaskAwaiter<List<Caliber>> v, ref List<Caliber> w, ref TaskAwaiter<SytarexCards> x, ref SytarexCards y, ref DateTime @as, ref Exception by, ref DatabaseEngine.blk db)
            {
                // (uint)(e - 3) > 10 is false only for e from 3 to 13, so those ids go to step 18
                // and any other id, including -1, goes to step 16. For example, e = 12 gives (0 -
                // 1) * -1 * 2 + 16 = 18.
                int @do = (((uint)(e - 3) > 10u ? 1 : 0) + -1) * -1 * 2 + 16;
                a = @do;
            }
            private static void OpenRemoteBaseKeyProcessorCount(ref int a, ref int b, ref int c, Exception d, ref int e, ref DatabaseEngine f, ref TaskAwaiter<int> g, ref bool i, ref TaskAwaiter<List<SytarexTypes>> k, ref List<SytarexTypes> n, ref TaskAwaiter<List<SytarexResults>> p, ref List<SytarexResults> q, ref List<SytarexResults> s, ref List<SytarexResults> t, ref ParameterExpression u, ref TaskAwaiter<List<Caliber>> v, ref List<Caliber> w, ref TaskAwaiter<SytarexCards> x, ref SytarexCards y, ref DateTime @as, ref Exception by, ref DatabaseEngine.blk db)
            {
                // Resumes after a card query: the awaiter parked in rvw is taken back and the
                // field is reset to default so it stops holding the finished task.
                TaskAwaiter<SytarexCards> @do = db.rvw;
                x = @do;
                db.rvw = default(TaskAwaiter<SytarexCards>);
                ref DatabaseEngine.blk @in = ref db;
                // Id -1 records that the routine is running again and is no longer parked at any
                // await.
                int ip = -1;
                int dt = ip;
                e = dt;
                @in.rve = ip;
                // GetResult returns the card or rethrows whatever the query failed with.
                SytarexCards id = x.GetResult();
                y = id;
                // A missing card is replaced by a new SytarexCards, so rvu is never null; an empty
                // RowGuid then sends the flow to step 68 and a real card to step 72.
                db.rvu = y ?? new SytarexCards();
                int @or;
                if (db.rvu.RowGuid == Guid.Empty) @or = 0; else {
                    @or = 1;
                }
                // An empty RowGuid gives 0*4+68 = 68 and any other gives 72.
                int @if = @or * 4 + 68;
                a = @if;
            }
            private static void CompletedTaskNewEnum(ref int a, ref int b, ref int c, Exception d, ref int e, ref DatabaseEngine f, ref TaskAwaiter<int> g, ref bool i, ref TaskAwaiter<List<SytarexTypes>> k, ref List<SytarexTypes> n, ref TaskAwaiter<List<SytarexResults>> p, ref List<SytarexResults> q, ref List<SytarexResults> s, ref List<SytarexResults> t, ref ParameterExpression u, ref TaskAwaiter<List<Caliber>> v, ref List<Caliber> w, ref TaskAwaiter<SytarexCards> x, ref SytarexCards y, ref DateTime @as, ref Exception by, ref DatabaseEngine.blk db)
            {
                ref DatabaseEngine.blk dt = ref db;
                // Await id 4 is one of two ids, 4 and 8, used for waiting on a caliber list; both
                // park the awaiter in rvv, so the step that resumes from rvv serves either.
                int id = 4;
                int @do = id;
                e = @do;
                dt.rve = id;
                // The awaiter is stored in rvv before registration so the resuming step can read
                // it back.
                db.rvv = v;
                db.rvf.AwaitUnsafeOnCompleted<TaskAwaiter<List<Caliber>>, DatabaseEngine.blk>(ref v, ref db);
                b = 126;
                c = 96;
            }
            private static void RegistryTimeZoneInformationgetSite(ref int a, ref int b, ref int c, Exception d, ref int e, ref DatabaseEngine f, ref TaskAwaiter<int> g, ref bool i, ref TaskAwaiter<List<SytarexTypes>> k, ref List<SytarexTypes> n, ref TaskAwaiter<List<SytarexResults>> p, ref List<SytarexResults> q, ref List<SytarexResults> s, ref List<SytarexResults> t, ref ParameterExpression u, ref TaskAwaiter<List<Caliber>> v, ref List<Caliber> w, ref TaskAwaiter<SytarexCards> x, ref SytarexCards y, ref DateTime @as, ref Exception by, ref DatabaseEngine.blk db)
            {
                // Takes the SytarexTypes list that was awaited in k and keeps it in db.rvk, where
                // it lasts past later suspensions.
                List<SytarexTypes> @do = k.GetResult();
                n = @do;
                db.rvk = n;
                // Loads the whole SytarexResults table, with no filter.
                TaskAwaiter<List<SytarexResults>> dt = f._database.Table<SytarexResults>().ToListAsync().GetAwaiter();
                p = dt;
                // Finished goes to 13 and unfinished goes to 11.
                int id = (p.IsCompleted ? 1 : 0) * 2 + 11;
                a = id;
            }
            private static void mnameEventTags(ref int a, ref int b, ref int c, Exception d, ref int e, ref DatabaseEngine f, ref TaskAwaiter<int> g, ref bool i, ref TaskAwaiter<List<SytarexTypes>> k, ref List<SytarexTypes> n, ref TaskAwaiter<List<SytarexResults>> p, ref List<SytarexResults> q, ref List<SytarexResults> s, ref List<SytarexResults> t, ref ParameterExpression u, ref TaskAwaiter<List<Caliber>> v, ref List<Caliber> w, ref TaskAwaiter<SytarexCards> x, ref SytarexCards y, ref DateTime @as, ref Exception by, ref DatabaseEngine.blk db)
            {
                b = 129;
            }
            private static void WriteIntPtrlpstrSchema(ref int a, ref int b, ref int c, Exception d, ref int e, ref DatabaseEngine f, ref TaskAwaiter<int> g, ref bool i, ref TaskAwaiter<List<SytarexTypes>> k, ref List<SytarexTypes> n, ref TaskAwaiter<List<SytarexResults>> p, ref List<SytarexResults> q, ref List<SytarexResults> s, ref List<SytarexResults> t, ref ParameterExpression u, ref TaskAwaiter<List<Caliber>> v, ref List<Caliber> w, ref TaskAwaiter<SytarexCards> x, ref SytarexCards y, ref DateTime @as, ref Exception by, ref DatabaseEngine.blk db)
            {
                // Resumes at await id 12: the int awaiter is taken from rvm, which is then reset
                // to default.
                TaskAwaiter<int> @do = db.rvm;
                g = @do;
                db.rvm = default(TaskAwaiter<int>);
                ref DatabaseEngine.blk @if = ref db;
                int @in = -1;
                int dt = @in;
                e = dt;
                @if.rve = @in;
                // The int result of the awaited operation is discarded; GetResult is called so
                // that any failure is rethrown here.
                g.GetResult();
                // Links the record in rvt to the card held in rvu, which the card step never
                // leaves null.
                db.rvt.SytarexCardRowGuid = db.rvu.RowGuid;
                // The int task of UpdateAsync reuses g, so the next suspension, if needed, again
                // waits on an int awaiter.
                @do = f._database.UpdateAsync((object)db.rvt).GetAwaiter();
                g = @do;
                // Finished gives 75 and unfinished gives 73.
                int id = (g.IsCompleted ? 1 : 0) * 2 + 73;
                a = id;
            }
            private static void BneUnSetAppDomainPolicy(ref int a, ref int b, ref int c, Exception d, ref int e, ref DatabaseEngine f, ref TaskAwaiter<int> g, ref bool i, ref TaskAwaiter<List<SytarexTypes>> k, ref List<SytarexTypes> n, ref TaskAwaiter<List<SytarexResults>> p, ref List<SytarexResults> q, ref List<SytarexResults> s, ref List<SytarexResults> t, ref ParameterExpression u, ref TaskAwaiter<List<Caliber>> v, ref List<Caliber> w, ref TaskAwaiter<SytarexCards> x, ref SytarexCards y, ref DateTime @as, ref Exception by, ref DatabaseEngine.blk db)
            {
                ref DatabaseEngine.blk dt = ref db;
                // Same suspension as CompletedTaskNewEnum, recorded under await id 8 instead of 4.
                int id = 8;
                int @do = id;
                e = @do;
                dt.rve = id;
                db.rvv = v;
                db.rvf.AwaitUnsafeOnCompleted<TaskAwaiter<List<Caliber>>, DatabaseEngine.blk>(ref v, ref db);
                b = 126;
                c = 96;
            }
            private static void getSystemPageSizegetControlPolicy(ref int a, ref int b, ref int c, Exception d, ref int e, ref DatabaseEngine f, ref TaskAwaiter<int> g, ref bool i, ref TaskAwaiter<List<SytarexTypes>> k, ref List<SytarexTypes> n, ref TaskAwaiter<List<SytarexResults>> p, ref List<SytarexResults> q, ref List<SytarexResults> s, ref List<SytarexResults> t, ref ParameterExpression u, ref TaskAwaiter<List<Caliber>> v, ref List<Caliber> w, ref TaskAwaiter<SytarexCards> x, ref SytarexCards y, ref DateTime @as, ref Exception by, ref DatabaseEngine.blk db)
            {
                // Resumes after a caliber query, whether the suspension recorded id 4 or 8,
                // because both keep the awaiter in rvv.
                TaskAwaiter<List<Caliber>> @do = db.rvv;
                v = @do;
                db.rvv = default(TaskAwaiter<List<Caliber>>);
                ref DatabaseEngine.blk @if = ref db;
                int @in = -1;
                int dt = @in;
                e = dt;
                @if.rve = @in;
                // w holds every caliber whose Name matched the filter, and may be empty.
                List<Caliber> id = v.GetResult();
                w = id;
                // Only the first match is used. With no match, the RowGuid comes from a new
                // Caliber() instead, so an empty result never throws here.
                db.rvj.caliberRowGuid = (System.Linq.Enumerable.FirstOrDefault<Caliber>((IEnumerable<Caliber>)w) ?? new Caliber()).RowGuid;
                // Control always goes on to step 61 after this, whichever name was searched.
                a = 61;
            }
            private static void ForwardRefGetTimeSpan(ref int a, ref int b, ref int c, Exception d, ref int e, ref DatabaseEngine f, ref TaskAwaiter<int> g, ref bool i, ref TaskAwaiter<List<SytarexTypes>> k, ref List<SytarexTypes> n, ref TaskAwaiter<List<SytarexResults>> p, ref List<SytarexResults> q, ref List<SytarexResults> s, ref List<SytarexResults> t, ref ParameterExpression u, ref TaskAwaiter<List<Caliber>> v, ref List<Caliber> w, ref TaskAwaiter<SytarexCards> x, ref SytarexCards y, ref DateTime @as, ref Exception by, ref DatabaseEngine.blk db)
            {
                ref DatabaseEngine.blk dt = ref db;
                // Await id 1 marks waiting on the SytarexTypes list;
                // RegistryTimeZoneInformationgetSite reads that result from k.
                int id = 1;
                int @do = id;
                e = @do;
                dt.rve = id;
                // The awaiter is copied into rvn so it is still available after the suspension.
                db.rvn = k;
                db.rvf.AwaitUnsafeOnCompleted<TaskAwaiter<List<SytarexTypes>>, DatabaseEngine.blk>(ref k, ref db);
                b = 126;
                c = 96;
            }
            private static void PrepareConstrainedRegionsNoOPInternalRM(ref int a, ref int b, ref int c, Exception d, ref int e, ref DatabaseEngine f, ref TaskAwaiter<int> g, ref bool i, ref TaskAwaiter<List<SytarexTypes>> k, ref List<SytarexTypes> n, ref TaskAwaiter<List<SytarexResults>> p, ref List<SytarexResults> q, ref List<SytarexResults> s, ref List<SytarexResults> t, ref ParameterExpression u, ref TaskAwaiter<List<Caliber>> v, ref List<Caliber> w, ref TaskAwaiter<SytarexCards> x, ref SytarexCards y, ref DateTime @as, ref Exception by, ref DatabaseEngine.blk db)
            {
                // Same lookup as InvalidHandleFromId, but for ".308 Win".
                AsyncTableQuery<Caliber> @if = f._database.Table<Caliber>();
                ParameterExpression @do = Expression.Parameter(typeof(Caliber), "i");
                u = @do;
                TaskAwaiter<List<Caliber>> dt = @if.Where(Expression.Lambda<Func<Caliber, bool>>((Expression)Expression.Equal((Expression)Expression.Property((Expression)u, typeof(Caliber).GetMethod("get_Name", new Type[] { })), (Expression)Expression.Constant((object)".308 Win", typeof(string))), new ParameterExpression[]{u})).ToListAsync().GetAwaiter();
                v = dt;
                // Finished gives 39 and unfinished gives 37.
                int id = (v.IsCompleted ? 1 : 0) * 2 + 37;
                a = id;
            }
            private static void IntTypeInfoAssemblyTargetedPatchBandAttribute(ref int a, ref int b, ref int c, Exception d, ref int e, ref DatabaseEngine f, ref TaskAwaiter<int> g, ref bool i, ref TaskAwaiter<List<SytarexTypes>> k, ref List<SytarexTypes> n, ref TaskAwaiter<List<SytarexResults>> p, ref List<SytarexResults> q, ref List<SytarexResults> s, ref List<SytarexResults> t, ref ParameterExpression u, ref TaskAwaiter<List<Caliber>> v, ref List<Caliber> w, ref TaskAwaiter<SytarexCards> x, ref SytarexCards y, ref DateTime @as, ref Exception by, ref DatabaseEngine.blk db)
            {
                // A negative e, meaning the routine is not parked at any await, gives 85; any id
                // of 0 or above gives 86. For example, e = -1 gives (1 - 1) * -1 + 85 = 85.
                int @do = ((e < 0 ? 1 : 0) + -1) * -1 * 1 + 85;
                a = @do;
            }
        }
    }
}
