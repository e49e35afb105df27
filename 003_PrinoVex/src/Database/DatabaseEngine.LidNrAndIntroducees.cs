/*
 * Finds rows by their Lid_NR number and reads introducee register entries over the shared async
 * SQLite connection _database. The generic lookup builds SQL from the type's table mapping, while
 * the shooter lookup uses a typed query. Register reads keep only entries dated on or after a
 * cutoff.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using SQLite;
using static PrinoVex.Database.DatabaseEngine;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        private async Task<T> GetItemLidNrAsync<T>(int Lid_NR) where T : new()
        {
            TableMapping map = await _database.GetMappingAsync<T>();
            // Table and column names come from the mapping of T, and Lid_NR is bound as a
            // parameter; with no match, FirstOrDefault gives default(T).
            List<T> results = await _database.QueryAsync<T>($"SELECT * FROM \"{map.TableName}\" WHERE \"{map.FindColumnWithPropertyName("Lid_NR").Name}\" = ?", Lid_NR);

            return results.FirstOrDefault();
        }

        public async Task<ShooterDataModel> GetItemLidNrAsync(int Lid_NR)
        {
            ShooterDataModel? results = await _database.Table<ShooterDataModel>().Where(p => p.Lid_NR == Lid_NR).FirstOrDefaultAsync();
            // No match yields an empty model, not null.
            return results ?? new ShooterDataModel();
        }

        async private Task<List<IntroduceeRegister>> GetIntroduceeRegisterItemsAsync(Guid memberRowGuid)
        {
            // DateTime.Now.Date is today's midnight, so only this member's entries from today
            // onward are read.
            List<IntroduceeRegister> items = await _database.Table<IntroduceeRegister>().Where(p => p.MemberRowGuid == memberRowGuid && p.EntryDate >= DateTime.Now.Date).ToListAsync();
            if (items.Count > 2 && _Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            {
                _Log.LogInformation("More then 2 attendance is recorded in the IntroduceeRegister database. This should not happen.");
            }

            return items ?? new List<IntroduceeRegister>();
        }

        async private Task<List<IntroduceeRegister>> GetIntroduceeRegisterItemsAsync(DateTime entryDate)
        {
            // The bound is inclusive, so entries exactly at entryDate are kept.
            List<IntroduceeRegister> items = await _database.Table<IntroduceeRegister>().Where(p => p.EntryDate >= entryDate).ToListAsync();

            return items ?? new List<IntroduceeRegister>();
        }
    }
}
