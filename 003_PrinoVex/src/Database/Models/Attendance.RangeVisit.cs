/*
 * Adds the range-visit data to the partial Attendance model. This covers the member Guid, entry
 * and exit dates, range start and end times, discipline and caliber text, amount, range number,
 * range type, and the status, caliber and weapon type Guids. FromHistory builds an Attendance from
 * an AttendanceHistory by copying values one by one. AttendanceHistory.FromAttendance goes the
 * other way, so the two convert a visit in both directions.
 */
using PrinoVex.Models;

using System;

namespace PrinoVex.Database.Models
{
    public partial class Attendance
    {
        private Guid _member_row_guid;
        private DateTime _entry_date;
        private DateTime _exit_date;
        private DateTime _range_start_time;
        private DateTime _range_end_time;
        private string _discipline;
        private string _caliber;
        private int _amount;
        private int _range_number;
        /// <summary>
        /// EnumRangeType comes from PrinoVex.Models, which is why that namespace is imported.
        /// </summary>
        private EnumRangeType _range_type;
        private Guid _status_type_row_guid;
        private Guid _caliber_type_row_guid;
        private Guid _weapon_type_row_guid;

        public Guid MemberRowGuid { get { return _member_row_guid; } set { _member_row_guid = value; } }
        public DateTime EntryDate { get { return _entry_date; } set { _entry_date = value; } }
        public DateTime ExitDate { get { return _exit_date; } set { _exit_date = value; } }
        public string Discipline { get { return _discipline; } set { _discipline = value; } }
        /// <summary>
        /// The Caliber text and CaliberTypeRowGuid are stored separately, and nothing here keeps
        /// them in step.
        /// </summary>
        public string Caliber { get { return _caliber; } set { _caliber = value; } }
        public int Amount { get { return _amount; } set { _amount = value; } }
        public int RangeNumber { get { return _range_number; } set { _range_number = value; } }
        public EnumRangeType RangeType { get { return _range_type; } set { _range_type = value; } }
        public Guid StatusTypeRowGuid { get { return _status_type_row_guid; } set { _status_type_row_guid = value; } }
        /// <summary>
        /// RangeStartTime and RangeEndTime are kept apart from EntryDate and ExitDate. Each of the
        /// four is set on its own.
        /// </summary>
        public DateTime RangeStartTime { get { return _range_start_time; } set { _range_start_time = value; } }
        public DateTime RangeEndTime { get { return _range_end_time; } set { _range_end_time = value; } }
        public Guid CaliberTypeRowGuid { get { return _caliber_type_row_guid; } set { _caliber_type_row_guid = value; } }
        public Guid WeaponTypeRowGuid { get { return _weapon_type_row_guid; } set { _weapon_type_row_guid = value; } }

        /// <summary>
        /// Builds a new Attendance rather than returning history itself, so the result is a plain
        /// Attendance, not an AttendanceHistory. It copies RowGuid, so the result keeps the history
        /// row's id, and it carries IsDeleted and LastChangeDate too. AttendanceRowGuid is not
        /// copied. All copied values are Guids, DateTimes, numbers, an enum or immutable strings,
        /// so the two objects share nothing that can change later. A null history throws a
        /// NullReferenceException.
        /// </summary>
        internal static Attendance FromHistory(AttendanceHistory history)
        {
            return new Attendance
            {
                MemberRowGuid = history.MemberRowGuid,
                EntryDate = history.EntryDate,
                ExitDate = history.ExitDate,
                Discipline = history.Discipline,
                Caliber = history.Caliber,
                Amount = history.Amount,
                RangeNumber = history.RangeNumber,
                RangeType = history.RangeType,
                RowGuid = history.RowGuid,
                LastChangeDate = history.LastChangeDate,
                StatusTypeRowGuid = history.StatusTypeRowGuid,
                RangeStartTime = history.RangeStartTime,
                RangeEndTime = history.RangeEndTime,
                CaliberTypeRowGuid = history.CaliberTypeRowGuid,
                WeaponTypeRowGuid = history.WeaponTypeRowGuid,
                IsDeleted = history.IsDeleted
            };
        }
    }
}
