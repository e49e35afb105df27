/*
 * Reads member rows through `_database`: a per-member change-date list for sync, a count of
 * non-deleted members, and single lookups by number or row GUID. The list and number lookup log
 * exceptions to App Center Crashes and return null, while the other two let exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Microsoft.AppCenter.Crashes;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<List<MemberChangedDateResponse>> GetAllRowsModifiedDateForSync()
        {
            try
            {
                List<MemberChangedDateResponse> test = new List<MemberChangedDateResponse>();
                // Only three columns are selected, so other model fields stay at their defaults;
                // sorting by Lid_NR happens in memory after the query.
                foreach (var item in (await _database.QueryAsync<ShooterDataModel>(
                        "SELECT Lid_NR, LastChangeDate, RowGuid FROM ShooterDataModel")).OrderBy(i => i.Lid_NR).ToList())
                    test.Add(new MemberChangedDateResponse()
                    {
                        Lid_NR = item.Lid_NR,
                        lastChangedDate = item.LastChangeDate,
                        MemberRowGuid = item.RowGuid,
                    });
                return test;
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                // Callers get null on failure, not an empty list.
                return null;
            }
        }
        
        public async Task<int> GetSizeOfDatabase()
        {
            // Rows flagged IsDeleted are left out of the count.
            return await _database.Table<ShooterDataModel>().Where(i => i.IsDeleted == false).CountAsync();
        }
        
        public async Task<ShooterDataModel> GetMemberByCompetitionNumber(int knsaNumber)
        {
            try
            {
                return await _database.Table<ShooterDataModel>().Where(i => i.Lid_NR == knsaNumber).FirstOrDefaultAsync();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return null;
            }
        }

        public async Task<ShooterDataModel> GetMemberByRowGuid(Guid rowGuid)
        {
            // A GUID with no match yields a new empty model rather than null.
            return await _database.Table<ShooterDataModel>().Where(i => i.RowGuid == rowGuid).FirstOrDefaultAsync() ?? new ShooterDataModel();
        }
    }
}
