/*
 * Lets a page announce its own disposal to subscribers through the OnDispose event, backed by the
 * disposing delegate field. Dispose raises that delegate and then suppresses finalization. Static
 * helpers add or remove a handler on the field with an Interlocked.CompareExchange retry loop. A
 * Start helper reads the field and tries one swap, and a Retry helper tries again from the value
 * the failed swap returned; both write a branch number saying whether the swap held.
 * RaiseDisposing invokes a snapshot of the field.
 */
namespace PrinoVex.CustomControls
{
    public partial class BrivevioContentPage : ContentPage, IDisposable
    {
        /// <summary>
        /// Multicast delegate behind OnDispose; null while no handler is attached.
        /// </summary>
        private BrivevioContentPage.DisposeHandler disposing;
        private static nint[] methodTable;

        private static void RemoveDisposingStart(ref int branch, ref int step, ref int reserved, ref BrivevioContentPage.DisposeHandler current, ref BrivevioContentPage.DisposeHandler expected, ref BrivevioContentPage.DisposeHandler updated, BrivevioContentPage page, BrivevioContentPage.DisposeHandler handler)
        {
            BrivevioContentPage.DisposeHandler found = page.disposing;
            current = found;
            BrivevioContentPage.DisposeHandler snapshot = current;
            expected = snapshot;
            // Delegate.Remove takes out the last occurrence of handler. It returns expected
            // unchanged when handler is not in it, and null when nothing is left.
            BrivevioContentPage.DisposeHandler combined = (BrivevioContentPage.DisposeHandler)Delegate.Remove(expected, handler);
            updated = combined;
            // The swap only takes effect if the field still equals expected; either way the value
            // the field held comes back into current for a retry.
            found = Interlocked.CompareExchange(ref page.disposing, updated, expected);
            current = found;
            // Reduces to 5 when the swap held and 4 when another thread changed the field first;
            // for example, a miss gives (0 - 1) * 1 + 5 = 4.
            int target = (((ReferenceEquals(current, expected) ? 1 : 0) + -1) * -1 * -1) + 5;
            branch = target;
        }

        private static void FinishRemoveDisposing(ref int branch, ref int step, ref int reserved, ref BrivevioContentPage.DisposeHandler current, ref BrivevioContentPage.DisposeHandler expected, ref BrivevioContentPage.DisposeHandler updated, BrivevioContentPage page, BrivevioContentPage.DisposeHandler handler)
        {
            step = 3;
        }

        private static void RemoveDisposingRetry(ref int branch, ref int step, ref int reserved, ref BrivevioContentPage.DisposeHandler current, ref BrivevioContentPage.DisposeHandler expected, ref BrivevioContentPage.DisposeHandler updated, BrivevioContentPage page, BrivevioContentPage.DisposeHandler handler)
        {
            // Retries from the value the failed swap returned rather than rereading the field.
            BrivevioContentPage.DisposeHandler snapshot = current;
            expected = snapshot;
            BrivevioContentPage.DisposeHandler combined = (BrivevioContentPage.DisposeHandler)Delegate.Remove(expected, handler);
            updated = combined;
            BrivevioContentPage.DisposeHandler found = Interlocked.CompareExchange(ref page.disposing, updated, expected);
            current = found;
            int target = (((ReferenceEquals(current, expected) ? 1 : 0) + -1) * -1 * -1) + 5;
            branch = target;
        }

        private static void RaiseDisposing(ref int branch, ref int step, ref int reserved, BrivevioContentPage page)
        {
            // Copying the field to a local first means a handler removed on another thread between
            // the null check and the call cannot leave a null to invoke.
            BrivevioContentPage.DisposeHandler handler = page.disposing;
            if (handler == null)
            {
                step = 0;
                return;
            }
            handler.Invoke(page, EventArgs.Empty);
            step = 0;
        }

        private static void FinishAddDisposing(ref int branch, ref int step, ref int reserved, ref BrivevioContentPage.DisposeHandler current, ref BrivevioContentPage.DisposeHandler expected, ref BrivevioContentPage.DisposeHandler updated, BrivevioContentPage page, BrivevioContentPage.DisposeHandler handler)
        {
            step = 0;
        }

        private static void AddDisposingRetry(ref int branch, ref int step, ref int reserved, ref BrivevioContentPage.DisposeHandler current, ref BrivevioContentPage.DisposeHandler expected, ref BrivevioContentPage.DisposeHandler updated, BrivevioContentPage page, BrivevioContentPage.DisposeHandler handler)
        {
            BrivevioContentPage.DisposeHandler snapshot = current;
            expected = snapshot;
            // Delegate.Combine with a null expected yields handler alone, so the first subscriber
            // needs no special case.
            BrivevioContentPage.DisposeHandler combined = (BrivevioContentPage.DisposeHandler)Delegate.Combine(expected, handler);
            updated = combined;
            BrivevioContentPage.DisposeHandler found = Interlocked.CompareExchange(ref page.disposing, updated, expected);
            current = found;
            int target = (((ReferenceEquals(current, expected) ? 1 : 0) + -1) * -1 * -1) + 2;
            branch = target;
        }

        private static void AddDisposingStart(ref int branch, ref int step, ref int reserved, ref BrivevioContentPage.DisposeHandler current, ref BrivevioContentPage.DisposeHandler expected, ref BrivevioContentPage.DisposeHandler updated, BrivevioContentPage page, BrivevioContentPage.DisposeHandler handler)
        {
            BrivevioContentPage.DisposeHandler found = page.disposing;
            current = found;
            BrivevioContentPage.DisposeHandler snapshot = current;
            expected = snapshot;
            BrivevioContentPage.DisposeHandler combined = (BrivevioContentPage.DisposeHandler)Delegate.Combine(expected, handler);
            updated = combined;
            found = Interlocked.CompareExchange(ref page.disposing, updated, expected);
            current = found;
            // Gives 2 when the swap held and 1 on a lost race, the add-side counterparts of 5 and
            // 4.
            int target = (((ReferenceEquals(current, expected) ? 1 : 0) + -1) * -1 * -1) + 2;
            branch = target;
        }

        static BrivevioContentPage() => InitializeMethodTable();

        private static void InitializeMethodTable() => methodTable = [];

        public delegate void DisposeHandler(BrivevioContentPage source, EventArgs args);

        /// <summary>
        /// Raised once the page is disposed, so its owner can let go of what the page holds.
        /// </summary>
        public event DisposeHandler OnDispose
        {
            add => disposing += value;
            remove => disposing -= value;
        }

        public void Dispose()
        {
            // Nothing records that disposal happened, so each call to Dispose invokes the handlers
            // again.
            disposing?.Invoke(this, EventArgs.Empty);
            GC.SuppressFinalize(this);
        }
    }
}
