/*
 * Clears the stored ammunition stock table, then walks each caliber's ammunition for sale and sums
 * its amounts. A second method saves the current local time as a JSON setting.
 */
using PrinoVex.Database.Models;
using Newtonsoft.Json;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task UpdateAmmunitionStock()
    {
        await this._database.DeleteAllAsync<AmmunitionStock_SOD>();
        List<Caliber> sodCalibers = await this.GetCalibers();
        for (int index = 0; index < sodCalibers.Count; index++)
        {
            Caliber caliber = sodCalibers.ElementAt<Caliber>(index);
            List<Ammunition> ammunitionList = await this.GetAmmunitionForSaleByCaliber(caliber.RowGuid, false);
            uint amount = 0;
            Guid guid = Guid.Empty;
            foreach (Ammunition ammunition in ammunitionList)
            {
                amount += ammunition.Amount;
                // Only the first ammunition's RowGuid is kept, because guid is assigned just while
                // it is still empty.
                if (!(Guid.Empty != guid))
                    guid = ammunition.RowGuid;
            }
        }
    }

    public async Task UpdateLastAppStartDate()
    {
        Setting setting = new Setting();
        setting.Key = "LastAppStartData";
        // DateTime.Now records local time, not UTC.
        setting.Value = JsonConvert.SerializeObject(new LastAppStartData()
        {
            LastAppStartDate = DateTime.Now
        });
        await this.SaveSetting(setting, true);
    }
}
