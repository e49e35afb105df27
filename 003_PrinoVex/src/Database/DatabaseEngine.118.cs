/*
 * Adds two maintenance passes that share the _database connection. CheckSport points each matched
 * result at the ".22 LR" caliber and writes it back, except results whose card type name contains
 * "Optisch". RetrieveFTPFiles re-encodes every member's Afbeelding image one row at a time,
 * raising StatusMessageChanged for each row and saving without sending to the cloud.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// Returns false at the first card with a null sytarexTypeRowGuid; updates already written
        /// remain, and later results are left untouched.
        /// </summary>
        private async Task<bool> CheckSport()
        {
            List<SytarexTypes> lst = await _database.Table<SytarexTypes>().ToListAsync();
            List<SytarexResults> allResults = await _database.Table<SytarexResults>().ToListAsync();
            foreach (SytarexTypes item in lst)
            {
                // Results are filtered in memory, so a result whose type guid matches no type is
                // never visited.
                List<SytarexResults> results = allResults.Where((SytarexResults i) => i.sytarexTypeRowGuid == item.RowGuid).ToList();
                foreach (SytarexResults res in results)
                {
                    SytarexCards card = await _database.Table<SytarexCards>().Where((SytarexCards i) => i.RowGuid == res.sytarexCardRowGuid).FirstOrDefaultAsync();
                    SytarexCards sytarexCards = card ?? new SytarexCards();
                    if (sytarexCards.RowGuid == Guid.Empty)
                    {
                        continue;
                    }
                    List<Caliber> list = await _database.Table<Caliber>().Where((Caliber i) => i.Name == ".22 LR").ToListAsync();
                    res.caliberRowGuid = (list.FirstOrDefault() ?? new Caliber()).RowGuid;
                    // The caliber is set on res before this check, but for "Optisch" cards the
                    // change is not saved.
                    if (sytarexCards.sytarexType.Name.Contains("Optisch", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (sytarexCards.sytarexTypeRowGuid == null)
                    {
                        return false;
                    }
                    await _database.UpdateAsync(res);
                }
            }
            return true;
        }

        public async Task RetrieveFTPFiles()
        {
            int num = 0;
            // The row count is read once and rows are fetched by position; with 3 rows the
            // messages run from "Optimizing record 0/3" to "2/3".
            int num2 = await _database.Table<ShooterDataModel>().CountAsync();
            string base64Image = default(string);
            ShooterDataModel shooterDataModel = default(ShooterDataModel);
            while (num < num2)
            {
                shooterDataModel = await _database.Table<ShooterDataModel>().ElementAtAsync(num);
                base64Image = await ImageProcessing.OptimizeBasae64Image(shooterDataModel.Afbeelding, FotoHelper.eOrientation.portrait);
                shooterDataModel.Afbeelding = base64Image;
                // Copying the handler to a local means a subscriber removed between the null check
                // and the call does no harm.
                StatusMessageChangedHandler statusMessageChangedHandler = this.StatusMessageChanged;
                if (statusMessageChangedHandler != null)
                {
                    statusMessageChangedHandler(this, "Optimizing record " + num + "/" + num2);
                }
                await SaveMember(shooterDataModel, sendToCloud: false);
                num++;
            }
        }
    }
}
