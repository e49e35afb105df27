/*
 * Each method looks up the stored counterpart of an incoming record and reports whether it exists
 * and whether the incoming copy is newer, returning an IsNewerRecordResponse without writing
 * anything. A stored record counts as missing when its RowGuid is Guid.Empty, and newness comes
 * from comparing LastChangeDate values.
 */
using PrinoVex.Database.Models;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public
        async Task<IsNewerRecordResponse> SaveShooterAsync(ShooterDataModel shooterDataModel)
    {
        var existingRecord = await GetRecord<ShooterDataModel>(shooterDataModel.RowGuid);

        bool recordExists = existingRecord.RowGuid != Guid.Empty;
        // A missing record counts as newer; otherwise the incoming date must be strictly later, so
        // stored 10:00 against incoming 10:05 gives true, while equal times give false.
        bool isNewerRecord = !recordExists || DateTime.Compare(existingRecord.LastChangeDate, shooterDataModel.LastChangeDate) < 0;

        IsNewerRecordResponse isNewerRecordResponse = new IsNewerRecordResponse()
        {
            RecordExists = recordExists,
            IsNewerRecord = isNewerRecord
        };

        return isNewerRecordResponse;
    }

    public
        async Task<IsNewerRecordResponse> SaveAttendanceAsync(Attendance attendance, bool fromNetMQ = false)
    {
        // The lookup uses MemberRowGuid rather than the attendance's own RowGuid, so it finds the
        // stored attendance for that member.
        var existingRecord = await GetAttendanceDataByMemberRowGuid(attendance.MemberRowGuid);

        bool recordExists = existingRecord.RowGuid != Guid.Empty;
        bool isNewerRecord = !recordExists || DateTime.Compare(existingRecord.LastChangeDate, attendance.LastChangeDate) < 0;

        IsNewerRecordResponse isNewerRecordResponse = new IsNewerRecordResponse()
        {
            RecordExists = recordExists,
            IsNewerRecord = isNewerRecord
        };

        return isNewerRecordResponse;
    }

    public
        async Task<IsNewerRecordResponse> SaveAttendanceHistoryAsync(AttendanceHistory attendanceHistory, bool fromNetMQ)
    {
        var existingRecord = await GetAttendanceHistoryDataByGuid(attendanceHistory.RowGuid);

        bool recordExists = existingRecord.RowGuid != Guid.Empty;

        // History entries are reported as newer whether or not one with this RowGuid already
        // exists.
        IsNewerRecordResponse isNewerRecordResponse = new IsNewerRecordResponse()
        {
            RecordExists = recordExists,
            IsNewerRecord = true
        };

        return isNewerRecordResponse;
    }

    internal
        async Task<IsNewerRecordResponse> SaveIntroduceeAsync(IntroduceeRegister introduceeRegisterModel)
    {
        var existingRecord = await GetIntroducee(introduceeRegisterModel) ?? new IntroduceeRegister();

        bool recordExists = existingRecord.RowGuid != Guid.Empty;
        // A missing record is not forced to newer here; the result rests only on the date
        // comparison, against the fallback instance when nothing was found.
        bool isNewerRecord = DateTime.Compare(existingRecord.LastChangeDate, introduceeRegisterModel.LastChangeDate) < 0;

        IsNewerRecordResponse isNewerRecordResponse = new IsNewerRecordResponse()
        {
            RecordExists = recordExists,
            IsNewerRecord = isNewerRecord
        };

        return isNewerRecordResponse;
    }    
}
