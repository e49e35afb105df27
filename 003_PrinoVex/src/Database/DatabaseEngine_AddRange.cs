/*
 * Reads shooter records through the shared SQLite connection, skipping rows flagged as deleted.
 * One method returns every live shooter, and the other returns the e-mail addresses of live
 * shooters whose S_Lid exactly equals the filter, sorted by address.
 */
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        public async Task<List<ShooterDataModel>> GetShooters()
        {
            return await _database.Table<ShooterDataModel>().Where(i => !i.IsDeleted).ToListAsync();
        }

        /// <summary>
        /// A null, empty or whitespace filter returns an empty list, not all addresses.
        /// </summary>
        public async Task<List<string>> GetEMails(string filter = "")
        {
            var result = new List<string>();
            var getcontacts = new List<ShooterDataModel>();

            // Filter
            if (!string.IsNullOrWhiteSpace(filter))
            {
                var find = filter;
                getcontacts = await _database.Table<ShooterDataModel>().OrderBy(i => i.E_Mail).Where(i => i.S_Lid == find && !i.IsDeleted).ToListAsync();

                foreach (ShooterDataModel i in getcontacts)
                {
                    result.Add(i.E_Mail);
                }
            }

            return result;
        }
    }
}
