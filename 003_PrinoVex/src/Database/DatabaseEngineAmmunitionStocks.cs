/*
 * Reports whether an incoming ammunition stock record is absent locally or has a later
 * LastChangeDate than the stock stored under the same RowGuid. The result comes back as an
 * IsNewerRecordResponse that pairs RecordExists with IsNewerRecord.
 */
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Database.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<IsNewerRecordResponse> RecordIsNewer_AmmunitionStock(Ammunition ammunitionStock, bool fromNetMQ)
        {
            try
            {
                var stockFromDb = await GetAmmunitionByGuid(ammunitionStock.RowGuid);
                if (stockFromDb.RowGuid == Guid.Empty)
                {
                    return new IsNewerRecordResponse()
                    {
                        RecordExists = false,
                        IsNewerRecord = true
                    };
                }
                else
                {
                    // Equal timestamps are not newer: a stored 10:05 against an incoming 10:05
                    // yields false.
                    bool isNewerRecord = stockFromDb.LastChangeDate < ammunitionStock.LastChangeDate;
                    return new IsNewerRecordResponse()
                    {
                        RecordExists = true,
                        IsNewerRecord = isNewerRecord
                    };
                }
            }
            catch (Exception ex)
            {
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
        }
    }
}
