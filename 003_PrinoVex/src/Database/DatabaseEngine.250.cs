using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging.Factory;
using SQLite;
using PrinoVex.Database.Models;
using FluentFTP.Rules;
using Newtonsoft.Json;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using System.Runtime.CompilerServices;
using System.ComponentModel.Design.Serialization;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// Runs the startup data pass in a fixed order: settings, then the three Sytarex tables, then
        /// Target, then the switch to the main page. Returns true whenever no call throws.
        /// </summary>
        public async Task<bool> LoadTableData()
        {
            List<Setting> settingsList = [.. await Conn.Table<Database.Models.Setting>().Where(x => x.Id > 0).ToListAsync()];

            foreach (Setting setting in settingsList)
            {
                // Looks up the stored row by Own_Key; when no match comes back, the setting is
                // inserted instead of updated.
                Setting? TempSetting = await Conn.Table<Database.Models.Setting>().Where(x => x.Id > 0 && x.Own_Key == setting.Own_Key).FirstOrDefaultAsync();

                if (TempSetting == null) { await Conn.InsertAsync(setting); continue; }
                TempSetting.Own_Value = setting.Own_Value;

                int Updated = await Conn.UpdateAsync(TempSetting);
            }  
                     
            // Defaults are inserted only when the table has no row with a positive Id, so existing
            // rows are never duplicated.
            if (await Conn.Table<SytarexTypes>().Where(x => x.Id > 0).CountAsync() == 0)
                await Conn.InsertAllAsync(Db_Functions.GetDefaultSytarexTypes(), typeof(SytarexTypes));

            if (await Conn.Table<SytarexCards>().Where(x => x.Id > 0).CountAsync() == 0)
                await Conn.InsertAllAsync(Db_Functions.GetDefaultSytarexCards(), typeof(SytarexCards));

            if (await Conn.Table<SytarexResults>().Where(x => x.Id > 0).CountAsync() == 0)
                await Conn.InsertAllAsync(Db_Functions.GetDefaultSytarexResults(), typeof(SytarexResults));

            // CreateTableAsync runs before the column rename, which only happens when Target
            // already holds at least one row and has no SYTAREX_Id column yet.
            CreateTableResult result = await Conn.CreateTableAsync<Target>();           
            List<Target> targetsList = [.. await Conn.Table<Target>().Take(1).ToListAsync()];
            List<SQLiteConnection.ColumnInfo> targetColumns = await Conn.GetTableInfoAsync(nameof(Target));
            if (targetsList.Count == 1 && !targetColumns.Any(c => string.Equals(c.Name, "SYTAREX_Id", StringComparison.OrdinalIgnoreCase)))
                foreach (Target target in targetsList)
                {

                    int rename = await Conn.RenameColumnAsync(nameof(Target), nameof(target.SYTAREX2), "SYTAREX_Id");
                    
                }

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The main page replaces window 0 after a 1.5 second pause on the main thread.
                await Task.Delay(1500);
                Application.Current!.Windows[0].Page = new AppMainPage();
            });


            return true;
        }

    }
}
