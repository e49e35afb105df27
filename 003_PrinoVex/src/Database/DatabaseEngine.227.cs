/*
 * Opens the local SQLite database and brings its tables and seed data up to date, alongside a few
 * data helpers. The constructor starts InitializeDatabaseAsync, which creates the connection,
 * creates or extends the model tables, and seeds default users, per-user rights, sale categories
 * and the first price list when they are absent. It records full success in _initialized so later
 * calls return at once. It also starts a one-time Dossier migration that sets _isHourglassActive
 * and reports progress through StatusMessageChanged. The other members total cartridge prices,
 * fill gaps in numeric dossier ids, and turn bytes into hex text.
 */
using PrinoVex.Classes;
using PrinoVex.Database.Models;
using SQLite;
using System.Text;
using System;
using System.IO;
using PrinoVex.Database;
using Common.Logging;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using Microsoft.Extensions.Logging.Abstractions;
using System.Data;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        #region Object
        /// <summary>
        /// The returned task is not awaited, so the constructor can return while tables are still
        /// being created or seeded.
        /// </summary>
        public DatabaseEngine()
        {
            InitializeDatabaseAsync();
        }

        public void Dispose()
        {
        }
        #endregion

        #region Init

        /// <summary>
        /// Returns true only after every step has run; with skip set it stops after the Dossier
        /// table and migration start, leaving _initialized false so a later call runs the full
        /// setup.
        /// </summary>
        public async Task<bool> InitializeDatabaseAsync(bool skip = false)
        {
            // Once a full run has succeeded, repeat calls do no work and report false.
            if (_initialized) return false;
            try
            {
                // Create the connection, this creates the blank database
                _database = new SQLiteAsyncConnection(MyApp.DatabasePath,
                    SQLiteOpenFlags.SharedCache | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
                // CreateTableAsync creates the table or adds columns for model properties the
                // stored table lacks, so it also serves as the schema upgrade step.
                await _database.CreateTableAsync<Dossier>(); // this alters when in model anything is changed/added
                // The migration is not awaited and keeps running alongside the seeding below.
                migrateAllDossiersToMilisecondsHaveTime();


                if (skip) return false;
                                
                #region user
                await _database.CreateTableAsync<Models.User>();
                // Default accounts are seeded only into an empty user table; passwords are stored
                // as SHA-256 hashes, and Order runs 0 to 3.
                if (await _database.Table<Models.User>().CountAsync() == 0)
                {
                    Models.User _user = new()
                    {
                        UserName = "Supervisor",
                        Password = Converters.Tools.ComputeSha256Hash("<DEFAULT_PASSWORD>"),
                        Order = 0
                    };
                    await _database.InsertAsync(_user);
                    _user = new()
                    {
                        UserName = "Admin",
                        Password = Converters.Tools.ComputeSha256Hash("<DEFAULT_PASSWORD>"),
                        Order = 1
                    };
                    await _database.InsertAsync(_user);
                    _user = new()
                    {
                        UserName = "User1",
                        Password = Converters.Tools.ComputeSha256Hash("<DEFAULT_PASSWORD>"),
                        Order = 2
                    };
                    await _database.InsertAsync(_user);
                    _user = new()
                    {
                        UserName = "User2",
                        Password = Converters.Tools.ComputeSha256Hash("<DEFAULT_PASSWORD>"),
                        Order = 3
                    };
                    await _database.InsertAsync(_user);
                }
                #endregion

                #region init rights
                // Rights are rebuilt for every user when the table is empty, or when its first row
                // has a Module15 value but no Module16 value; only that first row is inspected.
                bool need_roles_default = false;
                var roles = await _database.Table<Models.UserRight>().CountAsync();
                if (roles == 0)
                {
                    need_roles_default = true;
                }
                else
                {
                    var item = await _database.Table<Models.UserRight>().FirstOrDefaultAsync();
                    if (null != item.Module15)
                        if (null == item.Module16)
                            need_roles_default = true;
                }
                if (need_roles_default)
                {
                    var users = await _database.Table<Models.User>().ToListAsync();
                    foreach (var user in users)
                    {
                        // Reusing the existing row's Id makes InsertOrReplaceAsync overwrite that
                        // user's rights instead of adding a second row; Wait finishes each write
                        // before the next user.
                        Models.UserRight _role = new Models.UserRight(user.Id);
                        var item = await _database.Table<Models.UserRight>().Where(i => i.UserId == user.Id).FirstOrDefaultAsync();
                        if (null != item)
                        {
                            _role.Id = item.Id;//update that existing record
                        }
                        _database.InsertOrReplaceAsync(_role).Wait();
                    }
                }
 
                #endregion

                #region Categories init
                //check if we have to upgrade
                await _database.CreateTableAsync<PrinoVex.Database.Models.AmmunitionCategories>();
                // A table that has columns but none named Gun gets CreateTableAsync again so the
                // missing column is added; the status message tells the user an upgrade is
                // running.
                var _table_struc = MyApp.DB.GetTableInfo("AmmunitionCategories").ToList();
               if (_table_struc.Count > 0 && _table_struc.Find(t => t.Name == "Gun") == null)
                {
                    if (StatusMessageChanged != null) StatusMessageChanged(this, "Upgrading database...");
                    await _database.CreateTableAsync<PrinoVex.Database.Models.AmmunitionCategories>();
                }

                // Categories are seeded only when no row is marked IsForSale; the text before the
                // first '|' of each entry, trimmed, becomes the CategoryCode, so "9mm | pistol"
                // gives "9mm".
                List<AmmunitionCategories> cats = await MyApp.DB._database.Table<AmmunitionCategories>()
                                .Where(i => i.IsForSale == true).ToListAsync();
                if (cats.Count == 0)
                {
                    foreach (string key in Classes.DossierChoises.CaliberCategoriesForProcessingPrice)
                    {
                        AmmunitionCategories ammunitionCategoryItem = new()
                        {
                            CategoryCode = key.Split(['|'])[0].Trim() // ' ' never use space as separator since hunting price list has spaces
                        };
                        await MyApp.DB._database.InsertOrReplaceAsync(ammunitionCategoryItem);
                    }
                }
                #endregion

                #region PriceList1
                await _database.CreateTableAsync<PrinoVex.Database.Models.PriceList1>();
                // The price list is seeded when the table is empty or holds exactly 7 rows; any
                // other count leaves it as it is.
                if (await _database.Table<PrinoVex.Database.Models.PriceList1>().CountAsync() is 0 or 7)
                {
                    // Seeding runs when the price list table is empty or holds exactly seven rows,
                    // and rewrites rows through upserts.
                    await CreateLocalDataStoreFailIgnore<PriceList1>(DVLD.Helper.Invariant(), MyApp.DatabaseName, PrinoVex.Database.Models.PriceList1.GetPriceList1List());
                }
                #endregion


                #region G19final
                await _database.CreateTableAsync<PrinoVex.Database.Models.G19final>();
                #endregion

               
                // Each missing Dossier column triggers CreateTableAsync, and the column list is
                // read again so the next check sees the added column.
                var _tableInfo = MyApp.DB.GetTableInfo("Dossier").ToList();
                if (_tableInfo.Find(t => t.Name == "ReceivedKey1A") == null)
                {
                    await _database.CreateTableAsync<Dossier>();
                    _tableInfo = MyApp.DB.GetTableInfo("Dossier").ToList();// refresh
                }
                if (_tableInfo.Find(t => t.Name == "Chain_Id") == null)
                {
                    await _database.CreateTableAsync<Dossier>();
                    _tableInfo = MyApp.DB.GetTableInfo("Dossier").ToList();// refresh
                }

                _initialized = true;
                return _initialized;
            }
            catch (Exception ex)
            {
                // Any failure is logged, the status text is cleared and false is returned;
                // _initialized stays false so the next call retries the whole setup.
                _initialized = false;
                MyApp.LogWriter.LogToFile(ex);
                if (StatusMessageChanged != null) StatusMessageChanged(this, "");
                return false;
            }
        }

        /// <summary>
        /// Each item is upserted on its own so a failing row is skipped while the rest are still
        /// written; the result is always true.
        /// </summary>
        private async Task<bool> CreateLocalDataStoreFailIgnore<T>(string upsert, string databaseName, List<T> itemsToCreate)
        {
            foreach(var item in itemsToCreate)
            {
                try
                {
                    await MyApp.DB._database.InsertOrReplaceAsync(item); 
                }
                catch(Exception ex)
                {
                }
            }
            return true;
        }

        #endregion

        #region Migrates

        /// <summary>
        /// Only the first Dossier row decides whether migration runs; when its HaveTime is false,
        /// every row is rewritten in parallel after a four-second pause and HaveTime set true, so
        /// later starts skip the work.
        /// </summary>
        async void migrateAllDossiersToMilisecondsHaveTime()
        {
            //if the first item is not using miliseconds, all are updated too
            // else it will be skipped, and no need to check updates on every start. 
            //while it is doing, hourglass is active to let the user wait, because when impatient some item will not be in sync with each other

            _isHourglassActive = true;
            var item0 = await _database.Table<Dossier>().FirstOrDefaultAsync();
            if (null != item0 && item0.HaveTime == false)
            {
                // give time for user to cencel if … he is still in the update section (heavy workload)
                await Task.Delay(4000);
                _cancellationTokenSource = new CancellationTokenSource();
                if (StatusMessageChanged != null) await StatusMessageChanged(this, "Multithreaded: Dataupdate voor deze database …");

                List<Dossier> items = await MyApp.DB._database.Table<Dossier>().ToListAsync();
                if (null != items && items.First().HaveTime == false)
                {
                    var opts = new ParallelOptions();
                    opts.CancellationToken = _cancellationTokenSource.Token;
                    // One core is left free, with at least one worker: 8 processors give 7
                    // parallel updates, 1 processor gives 1.
                    opts.MaxDegreeOfParallelism = Math.Max(1, System.Environment.ProcessorCount - 1);
                    await Parallel.ForEachAsync(items, opts, async (item1, opts) =>
                    {
                        // Adds the millisecond part of the current clock (0 to 999) to WorkDate;
                        // the V510 values are computed after this change, from the updated item.
                        item1.WorkDate = item1.WorkDate.AddMilliseconds(DateTime.Now.Millisecond);
                        item1.V510_NoMinus48 = (Dossier.CalculateV510_NoMinus48(item1)).Substring(1);
                        item1.V510_BaseCode = Dossier.CalculateV510BaseCode(item1);

                        // BaseCode becomes the text of the adjusted WorkDate.
                        item1.BaseCode = item1.WorkDate.ToString();

                        item1.HaveTime = true;
                        int v = await MyApp.DB._database.UpdateAsync(item1);
                        // The progress count is the item's position in the list, not how many
                        // updates have finished, so numbers can arrive out of order.
                        if (StatusMessageChanged != null) await StatusMessageChanged(this, (items.IndexOf(item1) + 1).ToString() + " van " + items.Count.ToString());
                    });
                    if (StatusMessageChanged != null) await StatusMessageChanged(this, "Update voltooid");
                }
                else
                {
                    if (StatusMessageChanged != null) await StatusMessageChanged(this, "");
                }
            }
            // The hourglass is cleared on every path, including when no migration was needed.
            _isHourglassActive = false;
        }

        /// <summary>
        /// Runs synchronously despite being async; an empty list returns 0.
        /// </summary>
        public async Task<float> GetSum(List<AmmunitionCategory> selectedCartridges)
        {
            float sum = 0;
            if(selectedCartridges.Count > 0)
            foreach (AmmunitionCategory itemInstance in selectedCartridges)
            {
                float itemUnitPriceExMoms = itemInstance.Policy.UnitPriceExMoms;
                int itemQuantity = itemInstance.QuantityInWork;
                // The total is rounded to two decimals after each item, so 3 × 0.333 gives 1.00,
                // and adding another 3 × 0.333 gives 2.00 rather than a rounded 1.998.
                sum = (float)Math.Round(sum + (float)itemQuantity * itemUnitPriceExMoms, 2);
            }
            return (float)sum;
        }
        #endregion

        #region async
        /// <summary>
        /// the slow way
        /// </summary>
        async void syncMigrationIds()
        {
            //only numeric ids are taken into account
            var missedIds = _database.QueryAsync<Dossier>(@"select id from (
                                                                  select id + 1 id from Dossier where trim(id,'1234567890')='' 
                                                                  union all select 0) t where t.id not in (
                                                               select distinct Id from Dossier where trim(id,'1234567890')='')
                                                             order by id").Result;
            // The query keeps only ids made of digits (trim of all digits leaves an empty string);
            // for each it proposes id + 1, plus 0, and drops values already used, giving the gap
            // after each existing id.
            List<string> ids = new();
            foreach (var id in missedIds)
            {
                ids.Add(id.Id);
            }
            var currentIds = _database.QueryAsync<Dossier>(@"select Id from Dossier where trim(id,'1234567890')=''").Result;
            List<string> ids2 = new();
            foreach (var id2 in currentIds)
            {
                ids2.Add(id2.Id);
            }
            // Removes any candidate that the second list of current numeric ids still contains.
            var missing = ids.Except(ids2);

            foreach (string id in missing)
            {
                // Every gap is filled with a copy of the dossier whose key is 1; when that row is
                // absent the gap is skipped.
                var itemToDuplicate = await _database.FindAsync<Dossier>(1);
                if (itemToDuplicate == null)
                    continue;

                // The found object itself gets the new Id and is inserted as a new row, one insert
                // per gap.
                Dossier duplicate = itemToDuplicate;
                duplicate.Id = id;
                await _database.InsertAsync(duplicate);
            }
        }
        #endregion


        #region Methods
        /// <summary>
        /// Writes each byte as two lowercase hex digits in order, so bytes 0x0A and 0xFF give
        /// "0aff".
        /// </summary>
        public string GetAssemblyReference(byte[] raw)
        {
            StringBuilder ci = new();
            foreach (byte bt in raw)
            {
                ci.Append(bt.ToString("x2"));
            }
            return ci.ToString();
        }
        #endregion
    }
}
