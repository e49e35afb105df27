/*
 * Resolves the database ID of incoming member, attendance, status-type and category objects by
 * looking up a stored row with the same RowGuid and copying its ID onto the object. A returned
 * RowGuid of Guid.Empty counts as no match: members then retry by Lid_NR, and the others get ID 0.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task MatchExistingMemberId(ShooterDataModel shooterDataModel)
        {
            var existing = await GetMemberDataByMemberGuid(shooterDataModel.RowGuid);

            // No row has this RowGuid, so the lookup falls back to the member number.
            if (Guid.Empty == existing.RowGuid)
            {
                existing = await GetMemberDataByMemberID(shooterDataModel.Lid_NR, false);
            }

            // This only logs; the ID below is copied from whichever row was found.
            if (shooterDataModel.RowGuid != existing.RowGuid)
            {
                if (_Log.IsEnabled(LogLevel.Information))
                {
                    _Log.LogInformation("Member {Lid_NR} is stored under another RowGuid", shooterDataModel.Lid_NR);
                }
            }

            // This is copied even when neither lookup matched, so ID takes whatever the empty
            // result holds.
            shooterDataModel.ID = existing.ID;
        }

        public async Task MatchExistingAttendanceId(Attendance attendance)
        {
            var existing = await GetAttendanceDataByMemberRowGuid(attendance.MemberRowGuid);

            if (Guid.Empty == existing.RowGuid)
            {
                // Zero overwrites any ID already on the object.
                attendance.ID = 0;
            }
            else
            {
                attendance.ID = existing.ID;
            }
        }

        public async Task MatchExistingAttendanceStatusTypeId(AttendanceStatusType attendanceStatusType)
        {
            var existing = await GetAttendanceStatusTypeByGuid(attendanceStatusType.RowGuid);

            if (Guid.Empty == existing.RowGuid)
            {
                attendanceStatusType.ID = 0;
            }
            else
            {
                attendanceStatusType.ID = existing.ID;
            }
        }

        public async Task MatchExistingMemberCategoryId(MemberCategories memberCategory)
        {
            var existing = await GetMemberCategoryByGuid(memberCategory.RowGuid);

            if (Guid.Empty == existing.RowGuid)
            {
                memberCategory.ID = 0;
            }
            else
            {
                memberCategory.ID = existing.ID;
            }
        }
    }
}
