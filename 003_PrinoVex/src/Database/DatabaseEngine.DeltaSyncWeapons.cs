using PrinoVex.Database.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        /// <summary>
        /// Gets all weapons from the database ignoring synchronisation rules.
        /// Only usable for the delta sync server as it has the full database and can decide what to send to the clients
        /// </summary>
        public async Task<List<Weapons>> _getAllWeaponsForDeltaSyncServer()
        {
            try
            {
                return await _database.Table<Weapons>().ToListAsync();
            }
            catch (Exception e)
            {
                // Failures are logged and turned into an empty list, so callers cannot tell an
                // error from an empty table.
                _Log.LogError(e, "Get weapons unfiltered for the delta sync server failed.");
                return new List<Weapons>();
            }
        }
    }
}
