/*
 * Reads email, queue and card data through the shared _database connection. The queue and card
 * lookups return a newly constructed model instead of null when no row matches, so callers must
 * inspect fields rather than test for null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<List<string>> GetAspirantEmails()
        {
            return await GetEmailByType("aspirant");
        }

        public async Task<Models.Queue> GetQueueByName(string queueName)
        {
            // The queue is matched on its Type column. If several rows share that Type, the first
            // one returned wins.
            return await _database.Table<Models.Queue>()
                .Where(i => i.Type == queueName)
                .FirstOrDefaultAsync() ?? new Models.Queue();
        }

        public async Task<Models.SytarexCards> GetSytarexCard(Guid memberDataRowGuid, Guid sytarexTypeRowGuid, Guid caliberRowGuid, int year, int sytarexCardNumber)
        {
            // Rows flagged IsDeleted are skipped. All five keys must match.
            var records = await _database.Table<Models.SytarexCards>()
                .Where(i => i.MemberRowGuid == memberDataRowGuid
                            && i.SytarexTypeRowGuid == sytarexTypeRowGuid
                            && i.CaliberRowGuid == caliberRowGuid
                            && i.SytarexYear == year
                            && i.SytarexCardNumber == sytarexCardNumber
                            && !i.IsDeleted)
                .ToListAsync();
            // With no ordering applied, any duplicates resolve to whichever row the query returned
            // first.
            return records.FirstOrDefault() ?? new Models.SytarexCards();
        }
    }
}
