/*
 * Decides whether incoming member or sales-history data is newer than the stored copy by comparing
 * last-change dates, and fetches the first shooter by member number. The member overload wraps its
 * fields in a ShooterDataModel and passes it to the ShooterDataModel overload.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Services;
using SQLite;
using System.Linq.Expressions;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<IsNewerRecordResponse> IsNewerRecord(MemberChangedDateResponse member)
        {
            return await IsNewerRecord(new ShooterDataModel { RowGuid = member.MemberRowGuid, Lid_NR = member.Lid_NR, LastChangeDate = member.lastChangedDate });
        }

        public async Task<IsNewerRecordResponse> IsNewerRecord(PrinoVex.Database.Models.SalesDataHistory salesDataHistory, bool fromNetMQ=false)
        {      
            var member = await GetSalesDataHistoryByGuid(salesDataHistory.RowGuid);

            // A lookup whose RowGuid differs from the requested one counts as no stored record, so
            // the incoming record is reported as new.
            if (salesDataHistory.RowGuid != member.RowGuid)
            {
                return new IsNewerRecordResponse { RecordExists = false, IsNewerRecord = true };
            }

            // Only a strictly later incoming date counts as newer: stored 10:00 and incoming 10:05
            // gives true, and equal times give false.
            bool isNewerRecord = 0 > DateTime.Compare(member.LastChangeDate, salesDataHistory.LastChangeDate);
            return new IsNewerRecordResponse { RecordExists = true, IsNewerRecord = isNewerRecord };                        

        }                

        public async Task<ShooterDataModel> GetShooter(bool showDeletedItems)
        {
            ShooterDataModel shooter;
            if (showDeletedItems)
            {
                shooter = await _database.Table<ShooterDataModel>().Where(i => i.IsDeleted).OrderBy(i => i.Lid_NR).FirstOrDefaultAsync();
            }
            else
            {
                shooter = await _database.Table<ShooterDataModel>().Where(i => !i.IsDeleted).OrderBy(i => i.Lid_NR).FirstOrDefaultAsync();
            }

            // Callers get an empty model instead of null when no row matches the deleted filter.
            if (shooter == null)
            {
                return new ShooterDataModel();
            }
            return shooter;
        }

    }
}
