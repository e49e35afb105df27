/*
 * Marks sytarex results and sytarex types as deleted instead of removing rows: each method looks
 * the record up by RowGuid, treats an empty RowGuid as not found, then sets IsDeleted and saves
 * it.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task DeleteSytarexResult(SytarexResults sytarexResult)
        {
            var existing = await GetSytarexResult(sytarexResult.RowGuid);
            // With no match, nothing is saved and the caller gets no signal.
            if (Guid.Empty != existing.RowGuid)
            {
                existing.IsDeleted = true;
                await SaveSytarexResults(existing, false);
            }
        }

        public async Task<bool> DeleteSytarexTypes(Guid rowGuid)
        {
            var sytarexTypes = await GetSytarexTypesByRowGuid(rowGuid);
            // Unlike DeleteSytarexResult, a missing record is reported by returning false.
            if (Guid.Empty == sytarexTypes.RowGuid)
                return false;

            sytarexTypes.IsDeleted = true;
            await SaveSytarexTypes(sytarexTypes, false);
            return true;
        }
    }
}
