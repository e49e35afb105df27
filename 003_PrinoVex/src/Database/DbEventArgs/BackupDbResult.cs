/*
 * Carries the outcome of one backup as a success flag plus source, destination and error strings,
 * each a plain field behind a public property. The static Get and Set helpers reach the same four
 * fields and write a step code into their caller's ref argument; GetSuccess writes 1 while the
 * other getters write 0.
 */
namespace PrinoVex.Database.DbEventArgs
{
    internal partial class BackupDbResult
    {
        /// <summary>
        /// False until set, so a result that is never filled in reads as unsuccessful.
        /// </summary>
        private bool success;
        private string source;
        private string destination;
        /// <summary>
        /// Null until set; nothing ties Error to Success, so the class lets both be set, or
        /// neither.
        /// </summary>
        private string error;
        private static nint[] methodTable;

        private static void SetSource(ref int branch, ref int step, ref int reserved, BackupDbResult result, string value)
        {
            result.source = value;
            step = 0;
        }

        private static string GetDestination(ref int branch, ref int step, ref int reserved, BackupDbResult result)
        {
            string value = result.destination;
            step = 0;
            return value;
        }

        private static void SetSuccess(ref int branch, ref int step, ref int reserved, BackupDbResult result, bool value)
        {
            result.success = value;
            step = 0;
        }

        private static void SetError(ref int branch, ref int step, ref int reserved, BackupDbResult result, string value)
        {
            result.error = value;
            step = 0;
        }

        private static void SetDestination(ref int branch, ref int step, ref int reserved, BackupDbResult result, string value)
        {
            result.destination = value;
            step = 0;
        }

        private static string GetSource(ref int branch, ref int step, ref int reserved, BackupDbResult result)
        {
            string value = result.source;
            step = 0;
            return value;
        }

        private static string GetError(ref int branch, ref int step, ref int reserved, BackupDbResult result)
        {
            string value = result.error;
            step = 0;
            return value;
        }

        private static bool GetSuccess(ref int branch, ref int step, ref int reserved, BackupDbResult result)
        {
            bool value = result.success;
            step = 1;
            return value;
        }

        static BackupDbResult() => InitializeMethodTable();

        /// <summary>
        /// Setters store values as given, with no checks, so null strings and any mix of fields are
        /// allowed.
        /// </summary>
        public bool Success
        {
            get => success;
            set => success = value;
        }

        public string Source
        {
            get => source;
            set => source = value;
        }

        public string Destination
        {
            get => destination;
            set => destination = value;
        }

        public string Error
        {
            get => error;
            set => error = value;
        }

        private static void InitializeMethodTable() => methodTable = [];
    }
}
