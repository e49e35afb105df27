using PrinoVex.Database.Models;
using SQLite;
using System.Reflection.Metadata.Ecma335;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<ShooterDataModel> GetShooterByRowGuidAsync(Guid rowGuid)
        {
            var results = await this._database.Table<ShooterDataModel>().Where(p => p.RowGuid == rowGuid).ToListAsync();
            // When no row matches, a new default ShooterDataModel is returned instead of null.
            return results.FirstOrDefault() ?? new ShooterDataModel();
        }

        /// <summary>
        /// Sums one day's sale counts across ammunitions and groups them by calibre, giving one
        /// entry per calibre RowGuid in order of first appearance.
        /// </summary>
        public async Task<List<Caliber>> GetCalibersCountSoldAtDate(DateTime reportingDate)
        {
            var ammos = await this.GetAmmunitions();
            List<Caliber> list = new List<Caliber>();
            foreach (Ammunition ammunition in ammos)
            {
                Caliber caliberByRowGuid = await this.GetCaliberByRowGuid(ammunition.CaliberRowGuid);
                // Sales are reloaded for each ammunition. A sale counts when its RowGuid equals
                // the ammunition's RowGuid and its date part equals reportingDate's, so sales at
                // 09:00 and 23:59 on that day both count.
                List<SalesData> list2 = (await this.GetSalesDataAsync()).Where((Func<SalesData, bool>)delegate (SalesData salesData)
                {
                    if (salesData.RowGuid == ammunition.RowGuid)
                    {
                        return salesData.DateTime.Date == reportingDate.Date;
                    }

                    return false;
                }).ToList();
                if (list.Any((Func<Caliber, bool>)((Caliber x) => x.RowGuid == caliberByRowGuid.RowGuid)))
                {
                    // The Any check guarantees a match, and the result is the list's own object,
                    // so the increment below updates that entry in place.
                    Caliber caliber = list.Where<Caliber>((Func<Caliber, bool>)((Caliber x) => x.RowGuid == caliberByRowGuid.RowGuid)).FirstOrDefault() ?? new Caliber();
                    // This adds the further ammunition's sale count. For example, an
                    // ammunition with 3 sales gives 3, and a second ammunition of the same calibre
                    // with 2 sales raises it to 5.
                    caliber.NoOfRecords += list2.Count;
                }
                else
                {
                    // The first ammunition of a calibre creates the entry, even with zero sales,
                    // so every calibre that has an ammunition appears.
                    Caliber item = new Caliber
                    {
                        RowGuid = caliberByRowGuid.RowGuid,
                        CaliberType = caliberByRowGuid.CaliberType,
                        NoOfRecords = list2.Count,
                        Id = caliberByRowGuid.Id,
                        Created = caliberByRowGuid.Created
                    };
                    list.Add(item);
                }
            }
            return list;
        }
    }
}
