/*
 * Decides, for four record kinds, whether an incoming record is newer than the stored record with
 * the same RowGuid. Each overload fetches the stored copy through its own by-Guid lookup and
 * returns an IsNewerRecordResponse with RecordExists and IsNewerRecord. A looked-up record whose
 * RowGuid is Guid.Empty counts as absent, and an absent record is reported as newer. The overloads
 * share no state and repeat the same steps, so a change to one usually belongs in all four.
 */
using System;
using System.Threading.Tasks;
using PrinoVex.Database.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<IsNewerRecordResponse> IsNewerRecord(CanteenItems canteenItems, bool fromNetMQ)
        {

            // RowGuid is read from the result without a null check, so a missing row must come
            // back as an object whose RowGuid is Guid.Empty rather than as null.
            var existingRecord = await GetCanteenItemByGuid(canteenItems.RowGuid);

            if (!Guid.Empty.Equals(existingRecord.RowGuid))
            {

                // Only a strictly earlier stored date counts as newer: stored 10:00 and incoming
                // 10:05 gives Compare -1, so true, while equal timestamps give 0, so false.
                var result = DateTime.Compare(existingRecord.LastChangeDate, canteenItems.LastChangeDate) < 0;

                return new IsNewerRecordResponse
                {
                    RecordExists = true,
                    IsNewerRecord = result
                };

            }
            else
                return new IsNewerRecordResponse
                {
                    RecordExists = false,
                    IsNewerRecord = true
                };
        }

        /// <summary>
        /// Same steps as the CanteenItems overload, using the member category lookup.
        /// </summary>
        public async Task<IsNewerRecordResponse> IsNewerRecord(MemberCategories memberCategorie, bool fromNetMQ)
        {

            var existingRecord = await GetMemberCategoryByGuid(memberCategorie.RowGuid);

            if (!Guid.Empty.Equals(existingRecord.RowGuid))
            {

                var result = DateTime.Compare(existingRecord.LastChangeDate, memberCategorie.LastChangeDate) < 0;

                return new IsNewerRecordResponse
                {
                    RecordExists = true,
                    IsNewerRecord = result
                };

            }
            else
                return new IsNewerRecordResponse
                {
                    RecordExists = false,
                    IsNewerRecord = true
                };
        }

        /// <summary>
        /// Same steps for attendance status types, with the same Guid.Empty test for absence.
        /// </summary>
        public async Task<IsNewerRecordResponse> IsNewerRecord(PrinoVex.Database.Models.AttendanceStatusType attendanceStatusType, bool fromNetMQ)
        {

            var existingRecord = await GetAttendanceStatusTypeByGuid(attendanceStatusType.RowGuid);

            if (!Guid.Empty.Equals(existingRecord.RowGuid))
            {

                var result = DateTime.Compare(existingRecord.LastChangeDate, attendanceStatusType.LastChangeDate) < 0;

                return new IsNewerRecordResponse
                {
                    RecordExists = true,
                    IsNewerRecord = result
                };

            }
            else
                return new IsNewerRecordResponse
                {
                    RecordExists = false,
                    IsNewerRecord = true
                };
        }

        public async Task<IsNewerRecordResponse> IsNewerRecord(UserTagTypes UserTagType, bool fromNetMQ)
        {

            var existingRecord = await GetUserTagTypeByGuid(UserTagType.RowGuid);

            if (!Guid.Empty.Equals(existingRecord.RowGuid))
            {

                // As above, an equal or later stored LastChangeDate yields false here.
                var result = DateTime.Compare(existingRecord.LastChangeDate, UserTagType.LastChangeDate) < 0;

                return new IsNewerRecordResponse
                {
                    RecordExists = true,
                    IsNewerRecord = result
                };

            }
            else
                return new IsNewerRecordResponse
                {
                    RecordExists = false,
                    IsNewerRecord = true
                };
        }
    }
}
