/*
 * Decides, for four record types, whether an incoming record should count as newer than the stored
 * copy with the same RowGuid. Each method looks up the stored row by the incoming RowGuid. A
 * stored RowGuid of Guid.Empty counts as no existing record; otherwise the two LastChangeDate
 * values are compared. The methods share no state beyond the lookups they call.
 */
using PrinoVex.Database.Models;
using SQLite;
using System.Runtime.InteropServices;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<IsNewerRecordResponse> IsNewerUserTagRecord(bool fromNetMQ, UserTags userTag)
        {
            var tag = await this.GetUserTagByGuid(userTag.RowGuid);

            // A lookup result carrying Guid.Empty counts as absent, so the incoming tag is
            // reported as both new and newer without any date check.
            if (tag.RowGuid == Guid.Empty)
            {
                return new IsNewerRecordResponse()
                {
                    RecordExists = false,
                    IsNewerRecord = true
                };
            }

            // Compare is negative only when the stored date is strictly earlier. For example,
            // stored 09:59 against incoming 10:00 gives true, while equal timestamps give false.
            // DateTime.Compare looks at ticks only and ignores Kind.
            bool isNewer = DateTime.Compare(tag.LastChangeDate, userTag.LastChangeDate) < 0;

            return new IsNewerRecordResponse()
            {
                RecordExists = true,
                IsNewerRecord = isNewer
            };
        }

        public async Task<IsNewerRecordResponse> IsNewerUserRoleRecord(bool fromNetMQ, UserRoles userRole)
        {
            var role = await this.GetUserRoleByGuid(userRole.RowGuid);

            if (role.RowGuid == Guid.Empty)
            {
                return new IsNewerRecordResponse()
                {
                    RecordExists = false,
                    IsNewerRecord = true
                };
            }

            // Same strictly-earlier rule as for tags: a tie leaves the stored role counted as
            // current.
            bool isNewer = DateTime.Compare(role.LastChangeDate, userRole.LastChangeDate) < 0;

            return new IsNewerRecordResponse()
            {
                RecordExists = true,
                IsNewerRecord = isNewer
            };
        }

        public async Task<IsNewerRecordResponse> IsNewerWalletRecord(bool fromNetMQ, Wallet wallet)
        {
            var record = await this.GetWalletByGuid(wallet.RowGuid);

            if (record.RowGuid == Guid.Empty)
            {
                return new IsNewerRecordResponse()
                {
                    RecordExists = false,
                    IsNewerRecord = true
                };
            }

            // A tie on LastChangeDate reports the incoming wallet as not newer.
            bool isNewer = DateTime.Compare(record.LastChangeDate, wallet.LastChangeDate) < 0;

            return new IsNewerRecordResponse()
            {
                RecordExists = true,
                IsNewerRecord = isNewer
            };
        }

        public async Task<IsNewerRecordResponse> IsNewerSalesDataRecord(bool fromNetMQ, SalesData salesData)
        {
            var tag = await this.GetSalesDataByGuid(salesData.RowGuid);

            if (tag.RowGuid == Guid.Empty)
            {
                return new IsNewerRecordResponse()
                {
                    RecordExists = false,
                    IsNewerRecord = true
                };
            }

            // Here tag holds the stored sales data row, and the same strictly-earlier rule decides
            // the result.
            bool isNewer = DateTime.Compare(tag.LastChangeDate, salesData.LastChangeDate) < 0;

            return new IsNewerRecordResponse()
            {
                RecordExists = true,
                IsNewerRecord = isNewer
            };
        }
    }
}
