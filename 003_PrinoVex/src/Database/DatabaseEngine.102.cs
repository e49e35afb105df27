/*
 * Decides, for four record types, whether an incoming record should replace the stored copy. Each
 * overload looks up the stored row by the incoming RowGuid and compares last-change timestamps. A
 * lookup result whose RowGuid is Guid.Empty counts as no stored row, so the incoming record is
 * reported as new and newer.
 */
using PrinoVex.Database.Models;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<IsNewerRecordResponse> IsNewerRecordAvailable(bool fromNetMQ, AttendanceHistory attendanceHistory)
        {
            var existing = await GetAttendanceHistoryByGuid(attendanceHistory.RowGuid, true);
            // An empty RowGuid on the lookup result marks a missing row, so RecordExists is false
            // and IsNewerRecord is true, letting the caller insert it.
            if (existing.RowGuid == Guid.Empty)
            {
                return new IsNewerRecordResponse() { RecordExists = false, IsNewerRecord = true };
            }
            else
            {
                // Only a strictly later incoming LastChangeDate counts as newer; for example,
                // stored 10:00 and incoming 10:05 gives true, while equal timestamps give false.
                bool newer = DateTime.Compare(existing.LastChangeDate, attendanceHistory.LastChangeDate) < 0;
                return new IsNewerRecordResponse() { RecordExists = true, IsNewerRecord = newer };
            }
        }



        /// <summary>
        /// Same lookup-then-compare rule as the attendance overload, applied to caliber types.
        /// </summary>
        public async Task<IsNewerRecordResponse> IsNewerRecordAvailable(bool fromNetMQ, CaliberTypes caliberTypes)
        {
            var existing = await GetCaliberTypesByGuid(caliberTypes.RowGuid, true);
            if (existing.RowGuid == Guid.Empty)
            {
                return new IsNewerRecordResponse() { RecordExists = false, IsNewerRecord = true };
            }
            else
            {
                bool newer = DateTime.Compare(existing.LastChangeDate, caliberTypes.LastChangeDate) < 0;
                return new IsNewerRecordResponse() { RecordExists = true, IsNewerRecord = newer };
            }
        }



        /// <summary>
        /// Same rule applied to weapon types, with the same result when no stored row is found.
        /// </summary>
        public async Task<IsNewerRecordResponse> IsNewerRecordAvailable(bool fromNetMQ, WeaponTypes weaponTypes)
        {
            var existing = await GetWeaponTypesByGuid(weaponTypes.RowGuid, true);
            if (existing.RowGuid == Guid.Empty)
            {
                return new IsNewerRecordResponse() { RecordExists = false, IsNewerRecord = true };
            }
            else
            {
                bool newer = DateTime.Compare(existing.LastChangeDate, weaponTypes.LastChangeDate) < 0;
                return new IsNewerRecordResponse() { RecordExists = true, IsNewerRecord = newer };
            }
        }

        /// <summary>
        /// Same rule applied to canteen items.
        /// </summary>
        public async Task<IsNewerRecordResponse> IsNewerRecordAvailable(bool fromNetMQ, CanteenItems canteenItems)
        {
            var existing = await GetCanteenItemsByGuid(canteenItems.RowGuid, true);
            if (existing.RowGuid == Guid.Empty)
            {
                return new IsNewerRecordResponse() { RecordExists = false, IsNewerRecord = true };
            }
            else
            {
                bool newer = DateTime.Compare(existing.LastChangeDate, canteenItems.LastChangeDate) < 0;
                return new IsNewerRecordResponse() { RecordExists = true, IsNewerRecord = newer };
            }
        }

    }
}
