/*
 * Compares an incoming ammunition category with the stored copy that has the same RowGuid. It
 * reports whether that copy exists locally and whether the incoming category changed later. Any
 * exception raised by the lookup propagates unchanged to the caller.
 */
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<IsNewerRecordResponse> RecordIsNewer_AmmunitionCategory(AmmunitionCategories ammunitionCategory, bool fromNetMQ)
        {
            try
            {
                var categoryFromDb = await GetAmmunitionCategoryByGuid(ammunitionCategory.RowGuid);
                // Guid.Empty here means the lookup found no category, so the incoming one is
                // treated as newer without comparing dates.
                if (categoryFromDb.RowGuid == Guid.Empty)
                {
                    return new IsNewerRecordResponse()
                    {
                        RecordExists = false,
                        IsNewerRecord = true
                    };
                }
                else
                {
                    bool isNewerRecord = categoryFromDb.LastChangeDate < ammunitionCategory.LastChangeDate;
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
