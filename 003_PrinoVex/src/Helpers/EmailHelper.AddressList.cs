namespace PrinoVex.Helpers
{
    internal static partial class EmailHelper
    {
        /// <summary>
        /// The addresses joined with ';', through the steps JoinStart to JoinReturn; the enumerator
        /// is disposed whether the loop ends or an append throws.
        /// </summary>
        public static string ConvertEmailListToString(IEnumerable<string> addresses)
        {
            int state = 0, exit = 0, handler = 0;
            System.Text.StringBuilder builder = null;
            IEnumerator<string> enumerator = null;
            string current = null;
            JoinStart(ref state, ref exit, ref handler, null, ref builder, ref enumerator, ref current, addresses);
            JoinEnterTry(ref state, ref exit, ref handler, null, ref builder, ref enumerator, ref current, addresses);
            try
            {
                JoinMoveNext(ref state, ref exit, ref handler, null, ref builder, ref enumerator, ref current, addresses);
                while (state == 2)
                    JoinAppendCurrent(ref state, ref exit, ref handler, null, ref builder, ref enumerator, ref current, addresses);
            }
            finally
            {
                JoinCheckEnumerator(ref state, ref exit, ref handler, null, ref builder, ref enumerator, ref current, addresses);
                if (state == 6)
                    JoinDisposeEnumerator(ref state, ref exit, ref handler, null, ref builder, ref enumerator, ref current, addresses);
            }
            return JoinReturn(ref state, ref exit, ref handler, null, ref builder, ref enumerator, ref current, addresses);
        }
    }
}
