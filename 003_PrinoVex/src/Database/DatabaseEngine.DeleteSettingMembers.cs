/*
 * Removes settings by key and soft-deletes all members by flagging each one and saving it back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<int> DeleteSetting(string key)
        {
            // Every setting whose Key matches is removed, and DeleteAsync's count is returned.
            return await _database.Table<Models.Setting>().Where(i => i.Key == key).DeleteAsync();
        }

        public async Task<bool> DeleteAllMembers()
        {
            var allShooters = await GetAllMembers();

            foreach (var shooter in allShooters)
            {
                // Members are flagged rather than removed, so their rows stay stored.
                shooter.IsDeleted = true;
                await SaveMember(shooter, false);
            }

            // Reached only when every save completes; a failing save throws out of the loop
            // instead.
            return true;
        }
    }
}
