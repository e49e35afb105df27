using PrinoVex.Database.Models;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    /// <summary>The setting with this RowGuid, its value read as LoadSetting reads it; an empty Setting when there is none.</summary>
    public async Task<Setting> GetSettingByGuid(Guid rowGuid)
    {
        Setting? row = await _database.Table<Setting>().Where(i => i.RowGuid == rowGuid).FirstOrDefaultAsync();
        return row == null ? new Setting() : await LoadSetting(row.Key);
    }
}
