/*
 * Stores Attendance rows in their own table. The class inherits every Attendance value and adds
 * AttendanceRowGuid. FromAttendance copies a visit into a new history object.
 */
using PrinoVex.Models;
using SQLite;


namespace PrinoVex.Database.Models
{
    /// <summary>
    /// nameof gives SQLite-net the table name "AttendanceHistory", so renaming the class also
    /// renames the table.
    /// </summary>
    [Table(nameof(AttendanceHistory))]
    public class AttendanceHistory : Attendance
    {
        /// <summary>
        /// SQLite-net creates rows through this parameterless constructor when it reads the table.
        /// </summary>
        public AttendanceHistory()
        {

        }

        /// <summary>
        /// Copies the visit values and RowGuid one by one. IsDeleted and AttendanceRowGuid are left
        /// at their defaults for the caller to set.
        /// </summary>
        public static AttendanceHistory FromAttendance(Attendance result)
        {
            return new AttendanceHistory
            {
                MemberRowGuid = result.MemberRowGuid,
                EntryDate = result.EntryDate,
                ExitDate = result.ExitDate,
                Discipline = result.Discipline,
                Caliber = result.Caliber,
                Amount = result.Amount,
                RangeNumber = result.RangeNumber,
                RangeType = result.RangeType,
                RowGuid = result.RowGuid,
                LastChangeDate = result.LastChangeDate,
                StatusTypeRowGuid = result.StatusTypeRowGuid,
                RangeStartTime = result.RangeStartTime,
                RangeEndTime = result.RangeEndTime,
                CaliberTypeRowGuid = result.CaliberTypeRowGuid,
                WeaponTypeRowGuid = result.WeaponTypeRowGuid
            };
        }

        /// <summary>
        /// FromAttendance does not fill this value.
        /// </summary>
        public Guid AttendanceRowGuid { get; set; }
    }

}
