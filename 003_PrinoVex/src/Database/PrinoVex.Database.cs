/*
 * Saves an ammunition category through the SQLite connection. IsNewerRecord runs first and can end
 * the call early. RewriteUniqueKey then adjusts the record, and ID zero picks insert over update.
 * UnlockDb is called after a successful write, and any exception is logged and rethrown.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;
using System.Security.Cryptography;
namespace PrinoVex.Database;
public partial class DatabaseEngine : System.IDisposable
{
    public async global::System.Threading.Tasks.Task<global::PrinoVex.Database.Models.AmmunitionCategories> SaveAmmunitionCategory(global::PrinoVex.Database.Models.AmmunitionCategories ammunitionCategory, bool FromNetMQ = false)
    {
        try
        {
            global::PrinoVex.Database.Models.IsNewerRecordResponse isNewerResult = await this.IsNewerRecord(ammunitionCategory, FromNetMQ);
            // When the stored copy is newer, its Result goes back to the caller in place of the
            // argument, and nothing is written.
            if (isNewerResult.LocalIsNewer)
            {
                return isNewerResult.Result;
            }
            await this.RewriteUniqueKey(ammunitionCategory);
            // ID zero is treated as a record not yet stored, so it is inserted rather than
            // updated.
            if (ammunitionCategory.ID == 0)
            {
                int num = await this._database.InsertAsync(ammunitionCategory);
                // The check skips the JSON serialization when Information logging is off.
                if (this._Log.IsEnabled(global::Microsoft.Extensions.Logging.LogLevel.Information))
                {
                    this._Log.LogInformation("Inserted new SaveAmmunitionCategory to the database. {json}", new object[] { global::Newtonsoft.Json.JsonConvert.SerializeObject(ammunitionCategory) });
                }
                this.UnlockDb("SaveAmmunitionCategory");
                return ammunitionCategory;
            }
            await this._database.UpdateAsync(ammunitionCategory);
            this.UnlockDb("SaveAmmunitionCategory");
            return ammunitionCategory;
        }
        catch (global::System.Exception ex)
        {
            if (this._Log.IsEnabled(global::Microsoft.Extensions.Logging.LogLevel.Error))
            {
                this._Log.LogError(ex.Message);
            }
            // A bare throw keeps the original stack trace for the caller.
            throw;
        }
    }
}
