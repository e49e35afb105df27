using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using SQLite;
using System.Data;
using System.Runtime.InteropServices;
namespace PrinoVex.Database
{
    /// <summary>
    /// Database engine - Handles direct database operations for BRIVEVIO data
    /// </summary>
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// GetAllAsync - Loads all introducee register records
        /// </summary>
        public async Task<List<IntroduceeRegister>> GetAllAsync()
        {
            try
            {
                // Use Table<T>() to get ALL records (not just one type)
                return await _database.Table<IntroduceeRegister>().ToListAsync();
            }
            catch (Exception ex)
            {
                // Failures are logged and turned into an empty list, so callers see "no records"
                // rather than an exception.
                _Log.LogError(ex, "");
                return new List<IntroduceeRegister>();
            }
        }

        /// <summary>
        /// Looks up the stored introducee register record with the same RowGuid
        /// </summary>
        public async Task<IntroduceeRegister> SaveIntroduceeRegisterAsync(IntroduceeRegister introduceeRegisterModel)
        {
            // FirstOrDefaultAsync yields null when no stored record has this RowGuid.
            return await _database.Table<IntroduceeRegister>()
                .Where(p => p.RowGuid == introduceeRegisterModel.RowGuid)
                .FirstOrDefaultAsync();
        }

        public async Task<List<IntroduceeRegister>> GetIntroduceeRegister(MemberData memberData, DateTime date)
        {
            date = DateTime.Now;
            date = date.Date;

            // Only this member's entries dated from midnight today (local time) onward are
            // returned, so earlier visits are excluded.
            return await _database.Table<IntroduceeRegister>().Where(p => p.MemberRowGuid == memberData.RowGuid && p.EntryDate >= date).ToListAsync();

        }

        public async Task<List<SytarexCards>> GetSytarexCards()
        {
            try
            {
                // Use Table<T>() to get ALL records (not just one type)
                return await _database.Table<SytarexCards>().ToListAsync();
            }
            catch (Exception ex)
            {
                // As with the register, an empty list here can mean either no cards or a failed
                // read.
                _Log.LogError(ex, "");
                return new List<SytarexCards>();
            }
        }
        public async Task<List<SytarexTypes>> GetSytarexTypes()
        {
            try
            {
                // Use Table<T>() to get ALL records (not just one type)
                var results = await _database.Table<SytarexTypes>().ToListAsync();
                foreach (var item in results)
                {
                    var list = await _database.Table<SytarexCards>().Where(p => p.SytarexTypeRowGuid == item.RowGuid).ToListAsync();
                    // Every card type must end up with at least one card row, so a type with none
                    // gets a placeholder card with no Code and a fresh RowGuid.
                    if (list.Count == 0)
                    {
                        var sytarexCard = new SytarexCards
                        {

                            Name = null,
                            SytarexTypeRowGuid = item.RowGuid,
                            LastChangeDate = DateTime.Now,
                            RowGuid = Guid.NewGuid()
                        };
                        await _database.InsertOrReplaceAsync(sytarexCard);
                    }
                }
                // The returned types are the ones read before the loop; the placeholder inserts
                // only add card rows and do not change this list.
                return results;
            }
            catch (Exception ex)
            {
                // A failure partway through the loop keeps any placeholder cards already inserted,
                // yet the caller still gets an empty list.
                _Log.LogError(ex, "");
                return new List<SytarexTypes>();
            }
        }

    }
}
