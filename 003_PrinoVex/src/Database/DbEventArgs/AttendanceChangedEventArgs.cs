/*
 * Event data carrying one Attendance model. The property and the static get and set helpers all
 * read or write the same attendance field.
 */
namespace PrinoVex.Database.DbEventArgs
{
    public partial class AttendanceChangedEventArgs : EventArgs
    {
        private Models.Attendance attendance;
        private static nint[] methodTable;

        private static void SetAttendance(ref int branch, ref int step, ref int reserved, AttendanceChangedEventArgs args, Models.Attendance value)
        {
            args.attendance = value;
            step = 0;
        }

        private static Models.Attendance GetAttendance(ref int branch, ref int step, ref int reserved, AttendanceChangedEventArgs args)
        {
            Models.Attendance value = args.attendance;
            step = 2;
            return value;
        }

        static AttendanceChangedEventArgs() => InitializeMethodTable();

        /// <summary>
        /// Accepts null and can be reassigned at any time, since the setter stores the value
        /// without checks.
        /// </summary>
        public Models.Attendance Attendance
        {
            get => attendance;
            set => attendance = value;
        }

        private static void InitializeMethodTable() => methodTable = [];
    }
}
