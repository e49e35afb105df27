/*
 * Looks up one Target by its RowGuid through the shared _connection, and releases that connection
 * when the engine is disposed.
 */
using System.Data.Common;
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {




        public void Dispose()
        {
            // When _connection is null, Dispose does nothing.
            if (_connection is not null)
            {
                ((IDisposable)_connection).Dispose();
            }
        }





        public async Task<Target> GetTargetByGuid(Guid guid)
        {
            List<Target> targetsDatabase;
            try
            {
                targetsDatabase = await _connection.Table<Target>().Where(m => (m.RowGuid == guid)).ToListAsync();
                // An unmatched guid returns a new Target with ID 0 instead of null, so callers
                // check ID to detect absence.
                if (targetsDatabase.Count == 0)
                {
                    var noRecord = new Target();
                    noRecord.ID = 0;
                    return noRecord;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            // If several rows share the guid, only the first one returned is used.
            return targetsDatabase[0];
        }

    }
}
