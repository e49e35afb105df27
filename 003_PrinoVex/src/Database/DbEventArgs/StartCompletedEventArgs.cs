/*
 * Event data holding two flags, whether the start succeeded and whether it was a first run, each a
 * plain bool field behind a settable property. The static helpers read and write the same fields;
 * GetSuccess writes step 2 and GetFirstRun writes step 0.
 */
namespace PrinoVex.Database.DbEventArgs
{
    public partial class StartCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Defaults to false, so success must be set explicitly.
        /// </summary>
        private bool success;
        /// <summary>
        /// Defaults to false as well, so args built without setting it report that this is not a
        /// first run.
        /// </summary>
        private bool firstRun;
        private static nint[] methodTable;

        private static void SetSuccess(ref int branch, ref int step, ref int reserved, StartCompletedEventArgs args, bool value)
        {
            args.success = value;
            step = 0;
        }

        private static void SetFirstRun(ref int branch, ref int step, ref int reserved, StartCompletedEventArgs args, bool value)
        {
            args.firstRun = value;
            step = 0;
        }

        private static bool GetSuccess(ref int branch, ref int step, ref int reserved, StartCompletedEventArgs args)
        {
            bool value = args.success;
            step = 2;
            return value;
        }

        private static bool GetFirstRun(ref int branch, ref int step, ref int reserved, StartCompletedEventArgs args)
        {
            bool value = args.firstRun;
            step = 0;
            return value;
        }

        static StartCompletedEventArgs() => InitializeMethodTable();

        public bool Success
        {
            get => success;
            set => success = value;
        }

        public bool FirstRun
        {
            get => firstRun;
            set => firstRun = value;
        }

        private static void InitializeMethodTable() => methodTable = [];
    }
}
