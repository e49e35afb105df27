/*
 * Decides whether an incoming member record should replace the stored member by looking it up by
 * RowGuid and comparing last-change dates. A missing local row is reported as both absent and
 * newer.
 */
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<IsNewerRecordResponse> RecordIsNewer_Member(PrinoVex.Communication.Models.MemberChangedDateResponse member)
        {
            try
            {
                var assignmentFromDb = await GetMemberByGuid(member.RowGuid);
                // An empty RowGuid on the looked-up member is taken to mean no local record
                // exists.
                if (assignmentFromDb.RowGuid == Guid.Empty)
                {
                    return new IsNewerRecordResponse()
                    {
                        RecordExists = false,
                        IsNewerRecord = true
                    };
                }
                else
                {
                    // Only a strictly later date counts: stored 10:00 against incoming 10:05 gives
                    // true, and equal dates give false.
                    bool isNewerRecord = assignmentFromDb.LastChangeDate < member.LastChangeDate;
                    return new IsNewerRecordResponse()
                    {
                        RecordExists = true,
                        IsNewerRecord = isNewerRecord
                    };
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
