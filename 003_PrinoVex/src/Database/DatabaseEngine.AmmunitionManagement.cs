using PrinoVex.Database.Models;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    /// <summary>
    /// The database ID of the ammunition with this RowGuid; 0 when none is stored (a save then
    /// inserts it).
    /// </summary>
    public async Task<int> GetAmmunitionId(Guid rowGuid) => (await GetAmmunitionByGuid(rowGuid)).ID;
}
