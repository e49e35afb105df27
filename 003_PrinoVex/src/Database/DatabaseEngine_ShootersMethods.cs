/*
 * Looks up a user role by its row GUID through the shared _database connection.
 */
using PrinoVex.Database.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<UserRoles> GetRoleByGuid(object sender, Guid rowGuid)
        {
            const string methodCallInfo = $"{nameof(DatabaseEngine)}.{nameof(GetRoleByGuid)}";

            var roles = await _database!.Table<UserRoles>().Where(j => j.RowGuid == rowGuid).ToListAsync();

            // With no matching row this yields null despite the non-nullable return type.
            return roles.FirstOrDefault()!;
        }
    }
}
