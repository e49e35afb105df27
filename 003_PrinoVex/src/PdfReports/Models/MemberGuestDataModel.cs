/*
 * Pairs an optional member record with an optional attendance record; each value lives in one
 * field that two property names share, so writing through either name changes what both return.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.PdfReports.Models
{
    internal class MemberGuestDataModel
    {
        MemberData? member;
        AttendanceHistory? attendance;
        public MemberData? Member { get => member; set => member = value; }

        public AttendanceHistory? Attendance { get => attendance; set => attendance = value; }

        // The names the shot register fills and reads them under.
        public MemberData? MemberData { get => member; set => member = value; }
        public AttendanceHistory? AttendanceHistory { get => attendance; set => attendance = value; }
    }
}
