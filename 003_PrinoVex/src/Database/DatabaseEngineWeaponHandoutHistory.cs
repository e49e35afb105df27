/*
 * Checks an incoming weapon handout history entry against the local copy found by its RowGuid. It
 * returns whether that copy exists and whether the incoming entry carries a later LastChangeDate.
 * When nothing is stored, the entry is reported as newer.
 */
using PrinoVex.Database.Models;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<IsNewerRecordResponse> RecordIsNewer_WeaponHandoutHistory(WeaponsHandoutHistory weaponHandoutHistory, bool fromNetMQ)
        {
            try
            {
                var weaponHandoutHistoryFromDb = await GetWeaponsHandoutHistoryByGuid(weaponHandoutHistory.RowGuid);
                // A RowGuid of Guid.Empty stands for no stored handout entry, so IsNewerRecord is
                // set to true regardless of any dates.
                if (weaponHandoutHistoryFromDb.RowGuid == Guid.Empty)
                {
                    return new IsNewerRecordResponse()
                    {
                        RecordExists = false,
                        IsNewerRecord = true
                    };
                }
                else
                {
                    bool isNewerRecord = weaponHandoutHistoryFromDb.LastChangeDate < weaponHandoutHistory.LastChangeDate;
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
