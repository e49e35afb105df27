using SQLite;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using PrinoVex.Database.Models;
using System.Linq;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// Returns an empty type (Guid.Empty RowGuid) when no row matches the GUID or the only match
        /// is soft-deleted, as its callers check.
        /// </summary>
        public async Task<SytarexTypes> GetSytarexTypesByRowGuid(Guid? sytarexTypeRowGuid)
        {
            var sytarexTypes = await _database.QueryAsync<SytarexTypes>("SELECT * FROM SytarexTypes WHERE RowGuid = ? AND IsDeleted = 0", sytarexTypeRowGuid);
            return sytarexTypes.FirstOrDefault() ?? new SytarexTypes();
        }

        /// <summary>
        /// Asynchronously retrieves all SYTAREX types that are associated with cards belonging to the specified member data row and SYTAREX year.
        /// </summary>
        /// <param name="memberDataRowGuid">The unique identifier (GUID) of the member data row for which to retrieve SYTAREX types.</param>
        /// <param name="sytarexYear">The SYTAREX year to filter the cards by.</param>
        /// <returns>A list of distinct <see cref="SytarexTypes"/> objects associated with the specified member and SYTAREX year.</returns>
        public async Task<List<SytarexTypes>> GetSytarexTypesByMemberData(Guid memberDataRowGuid, int sytarexYear)
        {
            var sytarexCards = await _database.Table<SytarexCards>()
            .Where(i => i.MemberRowGuid == memberDataRowGuid
                  && i.SytarexYear == sytarexYear
                  && !i.IsDeleted)
            .ToListAsync();

            // Several cards of one member and year can share a certificate type; keeping the first
            // card per type ensures each type is queried and returned once.
            var distinctCards = sytarexCards.DistinctBy(c => c.SytarexTypeRowGuid);

            var sytarexTypes = new List<SytarexTypes>();

            // Loop through the cards and query the type of each one
            foreach (var card in distinctCards)
            {
                // One query per distinct type, run in sequence; if a type has been soft-deleted,
                // this yields null and a null entry is added to the list.
                var sytarexType = await GetSytarexTypesByRowGuid(card.SytarexTypeRowGuid);
                sytarexTypes.Add(sytarexType);
            }

            return sytarexTypes;
        }

    }
}
