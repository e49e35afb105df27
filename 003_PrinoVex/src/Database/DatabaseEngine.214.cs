using System;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    #region Upgrade Database Methods

    /// <summary>
    /// Upserts the version record. A count query on DatabaseNumber chooses between UpdateAsync and
    /// InsertAsync, so only the first call for a given DatabaseNumber takes the insert branch.
    /// Every step here passes DatabaseNumber 0, so once that row exists each later call takes the
    /// update branch. UpdateAsync locates its row through the DatabaseVersion model's primary key,
    /// not through the Where clause used for counting.
    /// </summary>
    private async Task UpgradeDatabase(DatabaseVersion version)
    {
        // CountAsync returns a single scalar instead of loading rows. For example, after step 1
        // has inserted DatabaseNumber 0, step 2 sees a count of 1 and updates rather than
        // inserting a second row.
        if (await _database.Table<DatabaseVersion>().Where(x => x.DatabaseNumber == version.DatabaseNumber).CountAsync() > 0)
            await _database.UpdateAsync(version);
        else
            await _database.InsertAsync(version);
    }

    private async Task<bool> ColumnExistsAsync(string table, string column)
    {
        // For example, ColumnExistsAsync("_Settings", "EnableSyslog") counts 1 once step 6 or step
        // 9 has added that column, giving true, and counts 0 before that, giving false.
        var count = await _database.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM pragma_table_info(?) WHERE name = ?;", table, column);
        return count > 0;
    }

    /// <summary>
    /// Records hotfix 1 when its gate matches and changes nothing else. Unlike the later steps it
    /// returns a plain Task with no success flag, so a caller cannot tell whether the body ran.
    /// </summary>
    private async Task UpgradeFrom0_0_0_1()
    {
        // When IsDatabaseOnVersion returns false for this version string, the method skips the
        // whole body.
        if (await IsDatabaseOnVersion("0.0.0.1"))
        {
            // Every step builds its version record the same way. DatabaseNumber, MajorVersion and
            // MinorVersion stay 0, only HotfixVersion changes, and UpgradeDate comes from local
            // time through DateTime.Now.
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 1,
                UpgradeDate = DateTime.Now
            };
            UpgradeDatabase(version);
        }
    }

    /// <summary>
    /// Step 2 adds three _Product columns. IsActive gets DEFAULT 1, so every existing product reads
    /// 1 afterwards, while the two HTML description columns start as NULL. The method returns true
    /// only when the gate matched and all three ALTER statements completed.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_2()
    {
        if (await IsDatabaseOnVersion("0.0.0.2"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 2,
                UpgradeDate = DateTime.Now
            };
            UpgradeDatabase(version);

            Task task8 = _database.ExecuteAsync("ALTER TABLE _Product ADD COLUMN IsActive BOOLEAN DEFAULT 1;");
            await task8;
            Task<int> task9 = _database.ExecuteAsync("ALTER TABLE _Product ADD COLUMN HtmlShortDescription TEXT;");
            await task9;
            task9 = _database.ExecuteAsync("ALTER TABLE _Product ADD COLUMN HtmlLongDescription TEXT;");
            await task9;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 3 replaces _ProductPrice completely. The plain DROP TABLE discards every existing price
    /// row and throws if the table is absent. The table is then recreated with a date range, an
    /// IsDefault flag, a price and a _Product foreign key, and no data is carried over.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_3()
    {
        if (await IsDatabaseOnVersion("0.0.0.3"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 3,
                UpgradeDate = DateTime.Now
            };
            // In this step the version row is written before the DROP and CREATE, so if either
            // statement throws, the stored record already names hotfix 3.
            await UpgradeDatabase(version);

            // The drop has to come before the create, because CREATE TABLE without IF NOT EXISTS
            // fails while the name is still taken.
            Task<int> task = _database.ExecuteAsync("DROP TABLE _ProductPrice;");
            await task;
            task = _database.ExecuteAsync("CREATE TABLE _ProductPrice ( " +
                                            "Id integer primary key autoincrement not null, " +
                                            "StartDate datetime, " +
                                            "EndDate datetime, " +
                                            "IsDefault boolean, " +
                                            "Price decimal, " +
                                            "_Product integer, " +
                                            "foreign key(_Product) references _Product(Id)); ");
            await task;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 4 creates _ProductDiscount with its own date range and a price per product. The plain
    /// CREATE TABLE throws if the table already exists. SQLite accepts the type name money and
    /// gives that column numeric affinity.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_4()
    {
        if (await IsDatabaseOnVersion("0.0.0.4"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 4,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);

            string createCommand = "CREATE TABLE _ProductDiscount ( " +
                                            "Id integer primary key autoincrement not null, " +
                                            "StartDate datetime, " +
                                            "EndDate datetime, " +
                                            "Price money, " +
                                            "_Product integer, " +
                                            "foreign key(_Product) references _Product(Id)); ";
            Task<int> task = _database.ExecuteAsync(createCommand);
            await task;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 5 adds an IsActive flag to _ProductDiscount with no default, so rows created since step
    /// 4 hold NULL in it until they are written.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_5()
    {
        if (await IsDatabaseOnVersion("0.0.0.5"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 5,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);

            Task<int> task = _database.ExecuteAsync("ALTER TABLE _ProductDiscount ADD COLUMN IsActive BOOLEAN;");
            await task;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 6 adds the EnableSyslog settings column and fills it through the model rather than
    /// through SQL. The settings object is read first and set to false in memory. It is written
    /// back with UpdateAsync only after the ALTER has run.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_6()
    {
        if (await IsDatabaseOnVersion("0.0.0.6"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 6,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);

            var settings = await GetSettingsAsync();
            settings.EnableSyslog = false;
            // The ALTER sits between the read and the write, so UpdateAsync finds the EnableSyslog
            // column in the table when it stores the object.
            await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN EnableSyslog BOOLEAN;");
            await _database.UpdateAsync(settings);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 7 only records hotfix 7. It returns false even when the gate matched and the record was
    /// written, so its result does not show whether the body ran.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_7()
    {
        if (await IsDatabaseOnVersion("0.0.0.7"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 7,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
        }
        return false;
    }
    /// <summary>
    /// Step 8 adds PlugInDirectory to _Settings and fills it with the relative path ./Plugins when
    /// the stored value is unset. The column is added before the settings are read, so both the
    /// read and SetSettingsAsync see it. A value already present is left untouched.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_8()
    {
        if (await IsDatabaseOnVersion("0.0.0.8"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 8,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);

            await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN PlugInDirectory TEXT;");

            var settings = await GetSettingsAsync();
            // Null and zero length both count as unset. For example, an empty string from an
            // earlier save is replaced just like NULL, while any non-empty path is kept.
            if (settings.PlugInDirectory == null || settings.PlugInDirectory.Length == 0)
            {
                settings.PlugInDirectory = "./Plugins";
                await SetSettingsAsync(settings);
            }

            return true;
        }

        return false;
    }
    /// <summary>
    /// Step 9 makes sure PlugInDirectory and EnableSyslog both exist, without failing when they
    /// already do. Each ALTER runs only when ColumnExistsAsync reports the column as absent. A
    /// database that missed steps 6 and 8 gets the columns with NULL values and no default.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_9()
    {
        if (await IsDatabaseOnVersion("0.0.0.9"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 9,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            // A database that already went through steps 6 and 8 has both columns, so both checks
            // return true, neither ALTER runs, and the step only records the version.
            if (!await ColumnExistsAsync("_Settings", "PlugInDirectory"))
                await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN PlugInDirectory TEXT;");
            if (!await ColumnExistsAsync("_Settings", "EnableSyslog"))
                await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN EnableSyslog BOOLEAN;");
            return true;
        }

        return false;
    }
    /// <summary>
    /// Step 10 adds five synchronization columns to _Settings: a client flag and a server flag, a
    /// server port, and a text column each for the client and the server. None of them has a
    /// default, so the existing rows hold NULL in all five.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_10()
    {
        if (await IsDatabaseOnVersion("0.0.0.10"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 10,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            // These are plain ALTERs awaited one by one. If one of these columns already exists,
            // that statement throws and the ones after it do not run.
            await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN SynchronizationClient BOOLEAN;");
            await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN SynchronizationClientPsK TEXT;");
            await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN SynchronizationServer BOOLEAN;");
            await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN SynchronizationServerPort number;");
            await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN SynchronizationServerPsK TEXT;");
            return true;
        }

        return false;
    }
    /// <summary>
    /// Step 11 adds MailCollectionInterval with no default, which leaves it NULL on the existing
    /// settings row.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_11()
    {
        if (await IsDatabaseOnVersion("0.0.0.11"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 11,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MailCollectionInterval NUMBER;");
            return true;
        }

        return false;
    }
    /// <summary>
    /// Step 12 creates _PrinterQueueLog with an autoincrement id, a timestamp, the printer,
    /// document, user and machine names, a type and a message. Step 36 later drops this table and
    /// recreates it with the same columns plus a NOT NULL id.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_12()
    {
        if (await IsDatabaseOnVersion("0.0.0.12"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 12,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);

            Task<int> task8 = _database.ExecuteAsync("CREATE TABLE _PrinterQueueLog ( Id integer primary key autoincrement, Stamp datetime, PrinterName Text, DocumentName Text, User Text, MachineName text, Type text, Message text); ");
            await task8;
            return true;
        }

        return false;
    }
    /// <summary>
    /// Step 13 records hotfix 13 and makes no schema change.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_13()
    {
        if (await IsDatabaseOnVersion("0.0.0.13"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 13,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            
            return true;
        }

        return false;
    }
    /// <summary>
    /// Step 14 rebuilds _ProductRacks and _StoreLocations from scratch, and both lose their rows.
    /// The rack table is dropped and recreated first, and its foreign key names _StoreLocations.
    /// SQLite does not require the referenced table to exist when a foreign key is declared.
    /// _StoreLocations then comes back with Block, Lane and Level text columns and an IsActive
    /// flag.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_14()
    {
        if (await IsDatabaseOnVersion("0.0.0.14"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 14,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);

            // Both DROP TABLE statements lack IF EXISTS, so this step throws unless both tables
            // are present.
            Task task9 = _database.ExecuteAsync("DROP TABLE _ProductRacks;");
            await task9;
            Task<int> task10 = _database.ExecuteAsync("CREATE TABLE _ProductRacks ( " +
                                            "Id integer primary key autoincrement not null, " +
                                            "_StoreLocation integer, " +
                                            "_Product integer, " +
                                            "Position varchar(45), " +
                                            "foreign key(_StoreLocation) references _StoreLocations(Id), " +
                                            "foreign key(_Product) references _Product(Id)); ");
            await task10;
            task10 = _database.ExecuteAsync("DROP TABLE _StoreLocations;");
            await task10;
            task10 = _database.ExecuteAsync("CREATE TABLE _StoreLocations ( " +
                                            "Id integer primary key autoincrement not null, " +
                                            "Block varchar(10), " +
                                            "Lane varchar(10), " +
                                            "Level varchar(10), " +
                                            "IsActive boolean); ");
            await task10;
            return true;
        }

        return false;
    }
    /// <summary>
    /// Step 15 adds IsDefault to _Company with DEFAULT 0, so every company starts at 0. It then
    /// sets the flag on the company returned by GetDefaultCompanyAsync and saves it with
    /// SetCompanyAsync. The column has to exist before that save so the flag has somewhere to be
    /// stored.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_15()
    {
        if (await IsDatabaseOnVersion("0.0.0.15"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 15,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            Task task10 = _database.ExecuteAsync("ALTER TABLE _Company ADD COLUMN IsDefault boolean DEFAULT 0;");
            await task10;

            var company = await GetDefaultCompanyAsync();
            company.IsDefault=true;
            await SetCompanyAsync(company);
            return true;
        }

        return false;
    }
    /// <summary>
    /// Step 16 adds MaintenanceMode, which defaults to 0, and a MaintenanceModeMessage text column
    /// that starts as NULL. SQLite does not enforce the 100 in varchar(100), so a longer message
    /// would still be stored.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_16()
    {
        if (await IsDatabaseOnVersion("0.0.0.16"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 16,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase (version);
            Task<int> task17 = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MaintenanceMode boolean DEFAULT 0;");
            await task17;
            task17 = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MaintenanceModeMessage varchar(100);");
            await task17;
            return true;
        }

        return false;
    }
    /// <summary>
    /// Step 17 drops _OrderLog and recreates it with a status, a status message, several timestamps
    /// and sync fields, tied to _Orders by a foreign key. Every existing log row is lost, and the
    /// plain DROP requires the table to exist.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_17()
    {
        if (await IsDatabaseOnVersion("0.0.0.17"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 17,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase (version);
            Task<int> task17 = _database.ExecuteAsync("DROP TABLE _OrderLog;");
            await task17;
            task17 = _database.ExecuteAsync("CREATE TABLE _OrderLog ( " +
                                    "Id integer primary key autoincrement not null, " +
                                    "Stamp datetime, " +
                                    "_Orders integer, " +
                                    "Status text, " +
                                    "StatusMessage text, " +
                                    "CreatedeStamp datetime, " +
                                    "UpdatedStamp datetime, " +
                                    "ResolveStamp datetime, " +
                                    "LastModStamp datetime, " +
                                    "Synced boolean, " +
                                    "SyncedStamp datetime, " +
                                    "foreign key(_Orders) references _Orders(Id)); ");
            await task17;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Step 18 creates _Wastes, which links an Epc text value and a timestamp to a _Product row
    /// through a foreign key.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_18()
    {
        if (await IsDatabaseOnVersion("0.0.0.18"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 18,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);

            Task<int> task18 = _database.ExecuteAsync("CREATE TABLE _Wastes ( " +
                                            "Id integer primary key autoincrement not null, " +
                                            "Epc varchar(25), " +
                                            "_Product integer, " +
                                            "Stamp datetime, " +
                                            "foreign key(_Product) references _Product(Id)); ");
            await task18;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Step 19 adds a nullable _Supplier integer to _Account. It follows the underscore naming used
    /// here for columns that hold another table's id, as with the _Product foreign keys.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_19()
    {
        if (await IsDatabaseOnVersion("0.0.0.19"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 19,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);

            // ADD COLUMN is used without a REFERENCES clause, so SQLite records no foreign key for
            // this column.
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Account ADD COLUMN _Supplier integer;");
            await task;


            return true;
        }

        return false;
    }

    /// <summary>
    /// Step 20 adds a nullable _Company integer to _Account, in the same form as step 19's
    /// _Supplier column.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_20()
    {
        if (await IsDatabaseOnVersion("0.0.0.20"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 20,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);

            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Account ADD COLUMN _Company integer;");
            await task;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Step 21 creates _Plugins with one row per plugin tied to a _Company by a foreign key. Each
    /// row holds a code, a description and four text columns for url, path, config and log
    /// directory.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_21()
    {
        if (await IsDatabaseOnVersion("0.0.0.21"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 21,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);

            Task<int> task = _database.ExecuteAsync("CREATE TABLE _Plugins ( " +
                                            "Id integer primary key autoincrement not null, " +
                                            "_Company integer, " +
                                            "Code varchar(50), " +
                                            "Description varchar(100), " +
                                            "Url varcgar(100), " +
                                            "Path varcgar(100), " +
                                            "Config varcgar(100), " +
                                            "LogDir varcgar(100), " +
                                            "foreign key(_Company) references _Company(Id)); ");
            await task;


            return true;
        }

        return false;
    }

    /// <summary>
    /// Step 22 adds AuditLogLevel and FileErrorLevel integer columns to _Settings.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_22()
    {
        if (await IsDatabaseOnVersion("0.0.0.22"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 22,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);

            // Neither level column has a default, so the existing row reads NULL for both until a
            // value is saved.
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN AuditLogLevel INTEGER;");
            await task;
            await UpgradeDatabase(version);

            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN FileErrorLevel INTEGER;");
            await task;


            return true;
        }

        return false;
    }

    /// <summary>
    /// Step 23 rebuilds _AuditActionTypes and seeds it with 26 action codes. Each code has a
    /// description and a Level that groups related codes, such as Read and Load at level 2, or the
    /// four RtspCamera entries at level 11. Dropping first discards any earlier rows and layout,
    /// and the plain DROP needs the table to exist.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_23()
    {
        if (await IsDatabaseOnVersion("0.0.0.23"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 23,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);

            Task<int> task = _database.ExecuteAsync("DROP TABLE _AuditActionTypes;");
            await task;
            // Id is an integer primary key without autoincrement, so the explicit ids in the
            // inserts are kept. Quoted ids such as '1' are stored as integers, because an integer
            // primary key column only holds integer values.
            task = _database.ExecuteAsync("CREATE TABLE _AuditActionTypes ( " +
                                    "Id integer primary key, " +
                                    "Description Text, " +
                                    "Level integer); ");
            await task;
            // The ids leave gaps between groups, for example 4 then 11, and 52 then 71, so code
            // must not assume they are contiguous.
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('1', 'Reserve', 1);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('2', 'Release', 1);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('3', 'Unreserve', 1);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('4', 'Pack', 1);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('11', 'Read', 2);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('12', 'Load', 2);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('21', 'Write', 3);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('22', 'Print', 3);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('31', 'Picking', 4);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('32', 'PickingApproved', 4);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('33', 'Nok', 4);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('41', 'Unit', 5);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('42', 'Unload', 5);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('51', 'Order', 6);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('52', 'Invoice', 6);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('71', 'Refresh', 7);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('72', 'Identify', 7);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('81', 'MachinePause', 8);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('82', 'MachineWarning', 8);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('83', 'MachineError', 8);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('91', 'NoAction', 9);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('101', 'NoKeyboardReader', 10);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('111', 'RtspCameraStart', 11);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('112', 'RtspCameraStop', 11);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('113', 'RtspCameraWarning', 11);");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _AuditActionTypes VALUES('114', 'RtspCameraError', 11);");
            await task;


            return true;
        }

        return false;
    }

    /// <summary>
    /// Step 24 adds a Language column to _Settings and issues an UPDATE that sets it to 'English'
    /// on every row. Step 63 later drops this column and replaces it with one holding a locale
    /// code.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_24()
    {
        if (await IsDatabaseOnVersion("0.0.0.24"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 24,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);

            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN Language VARCHAR(20);");
            await task;
            task = _database.ExecuteAsync("UPDATE _Settings SET Language = 'English';");

            return true;
        }

        return false;
    }

    /// <summary>
    /// Step 25 adds MailSmtpClientIdent to _Settings. ConfigureAwait(false) lets the rest of the
    /// method, here only the return, continue without the captured context.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_25()
    {
        if (await IsDatabaseOnVersion("0.0.0.25"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 25,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            Task clientIdentTask = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MailSmtpClientIdent VARCHAR(80);");
            await clientIdentTask.ConfigureAwait(false);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Step 26 adds EnableTopBarDevice, set to false, and three menu language columns, each filled
    /// with 'Nederlands' on every settings row. Step 63 later resets these menu columns to 'nl-NL'.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_26()
    {
        if (await IsDatabaseOnVersion("0.0.0.26"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 26,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            // Each UPDATE follows its own ALTER because a column has to exist before it can be
            // set. SQLite stores the false keyword as 0.
            Task task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN EnableTopBarDevice BOOLEAN;");
            await task;
            task = _database.ExecuteAsync("UPDATE _Settings SET EnableTopBarDevice = false;");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MenuLanguage VARCHAR(20);");
            await task;
            task = _database.ExecuteAsync("UPDATE _Settings SET MenuLanguage = 'Nederlands';");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MenuSetupLanguage VARCHAR(20);");
            await task;
            task = _database.ExecuteAsync("UPDATE _Settings SET MenuSetupLanguage = 'Nederlands';");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MenuCalibrateLanguage VARCHAR(20);");
            await task;
            task = _database.ExecuteAsync("UPDATE _Settings SET MenuCalibrateLanguage = 'Nederlands';");
            await task;


            return true;
        }

        return false;
    }

    /// <summary>
    /// Step 27 adds four printer and document name columns to _Settings, all NULL at first. The
    /// method returns true whether or not the gate matched, so its result cannot tell a caller that
    /// the step ran. Steps 28 to 31 and step 48 return in the same way.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_27()
    {
        if (await IsDatabaseOnVersion("0.0.0.27"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 27,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            Task task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN LabelPrinterName VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN DefaultDocumentName VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN DefaultPackDocumentName VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN CompanyDocumentName VarChar(100);");
            await task;
        }
        return true;
    }

    /// <summary>
    /// Step 28 adds EnableRfid to _Settings and issues an UPDATE that sets it to 1 on every row.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_28()
    {
        if (await IsDatabaseOnVersion("0.0.0.28"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 28,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            Task task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN EnableRfid BOOLEAN;");
            await task;
            task = _database.ExecuteAsync("UPDATE _Settings SET EnableRfid = 1;");
        }
        return true;
    }

    /// <summary>
    /// Step 29 adds a nullable _Customer integer to _Account, in the same form as steps 19 and 20.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_29()
    {
        if (await IsDatabaseOnVersion("0.0.0.29"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 29,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Account ADD COLUMN _Customer integer;");
            await task;
        }
        return true;
    }

    /// <summary>
    /// Step 30 creates _Customer with a name, a customer code, address fields, an email address and
    /// a phone number. The plain CREATE TABLE fails if the table already exists. Step 29 added
    /// _Account._Customer before this table existed, and no constraint links the two.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_30()
    {
        if (await IsDatabaseOnVersion("0.0.0.30"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 30,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("CREATE TABLE _Customer ( " +
                                "Id integer primary key autoincrement not null, " +
                                "Name varchar(100), " +
                                "Customer varchar(45), " +
                                "Adres varchar(45), " +
                                "PostalCode varchar(20), " +
                                "City varchar(45), " +
                                "Country varchar(45), " +
                                "EmailAddress varchar(45), " +
                                "PhoneNumber varchar(45));");
            await task;
        }
        return true;
    }

    /// <summary>
    /// Step 31 adds ShowPackDate and ShowPackUser to _Settings and sets both to false, which SQLite
    /// stores as 0.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_31()
    {
        if (await IsDatabaseOnVersion("0.0.0.31"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 31,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN ShowPackDate BOOLEAN;");
            await _database.ExecuteAsync("UPDATE _Settings SET ShowPackDate = false;");
            await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN ShowPackUser BOOLEAN;");
            await _database.ExecuteAsync("UPDATE _Settings SET ShowPackUser = false;");
        }
        return true;
    }

    /// <summary>
    /// Step 32 adds EnableProductImages and sets it to false on every settings row.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_32()
    {
        if (await IsDatabaseOnVersion("0.0.0.32"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 32,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN EnableProductImages BOOLEAN;");
            await _database.ExecuteAsync("UPDATE _Settings SET EnableProductImages = false;");
        }
        return true;
    }

    /// <summary>
    /// Step 33 adds three integer columns to _Settings. MaximumPickingOffset is set to 3.
    /// WithdrawalStockLevel and SupplyStockLevel are set with the false keyword, which SQLite
    /// stores as the integer 0.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_33()
    {
        if (await IsDatabaseOnVersion("0.0.0.33"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 33,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            // Every column gets its ALTER before its UPDATE, so the existing row ends with 3, 0
            // and 0 in the three new columns.
            await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MaximumPickingOffset INTEGER;");
            await _database.ExecuteAsync("UPDATE _Settings SET MaximumPickingOffset = 3;");
            await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN WithdrawalStockLevel INTEGER;");
            await _database.ExecuteAsync("UPDATE _Settings SET WithdrawalStockLevel = false;");
            await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN SupplyStockLevel INTEGER;");
            await _database.ExecuteAsync("UPDATE _Settings SET SupplyStockLevel = false;");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 34 adds SuppressNokMessages with no default, so it starts as NULL.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_34()
    {
        if (await IsDatabaseOnVersion("0.0.0.34"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 34,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN SuppressNokMessages BOOLEAN;");
            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 35 adds five text columns to _PickList, Pallet, BusinessRelation, SupplierPo,
    /// StorageLocation and Orientation, each NULL on existing rows.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_35()
    {
        if (await IsDatabaseOnVersion("0.0.0.35"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 35,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            await _database.ExecuteAsync("ALTER TABLE _PickList ADD COLUMN Pallet TEXT;");
            await _database.ExecuteAsync("ALTER TABLE _PickList ADD COLUMN BusinessRelation TEXT;");
            await _database.ExecuteAsync("ALTER TABLE _PickList ADD COLUMN SupplierPo TEXT;");
            await _database.ExecuteAsync("ALTER TABLE _PickList ADD COLUMN StorageLocation TEXT;");
            await _database.ExecuteAsync("ALTER TABLE _PickList ADD COLUMN Orientation TEXT;");

            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 36 rebuilds _PrinterQueueLog with the columns from step 12 and a NOT NULL id. DROP
    /// TABLE IF EXISTS lets the step run whether or not step 12 created the table. Either way,
    /// every logged entry is discarded.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_36()
    {
        if (await IsDatabaseOnVersion("0.0.0.36"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 36,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            await _database.ExecuteAsync("DROP TABLE IF EXISTS _PrinterQueueLog;");

            await _database.ExecuteAsync("CREATE TABLE _PrinterQueueLog ( " +
                                            "Id integer primary key autoincrement not null, " +
                                            "Stamp datetime, " +
                                            "PrinterName Text, " +
                                            "DocumentName Text, " +
                                            "User Text, " +
                                            "MachineName text, " +
                                            "Type text, " +
                                            "Message text) ; ");

            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 37 adds EnableTraceVisualization and sets it to false on every settings row.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_37()
    {
        if (await IsDatabaseOnVersion("0.0.0.37"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 37,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN EnableTraceVisualization BOOLEAN;");
            await _database.ExecuteAsync("UPDATE _Settings SET EnableTraceVisualization = false;");

            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 38 replaces _RfidPicking with a table that holds an Epc, a product id and a note. The
    /// plain DROP needs the table to exist, and it discards the table's rows.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_38()
    {
        if (await IsDatabaseOnVersion("0.0.0.38"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 38,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            // The new table declares no foreign key on _Product, unlike _Wastes from step 18,
            // which holds a similar Epc and product pair.
            Task<int> task = _database.ExecuteAsync("DROP TABLE _RfidPicking;");
            await task;
            task = _database.ExecuteAsync("CREATE TABLE _RfidPicking ( " +
                                "Id integer primary key autoincrement not null, "+
                                "Epc varchar(25)," +
                                "_Product integer," +
                                "Note varchar(100));");
            await task;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 39 records hotfix 39 and makes no schema change.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_39()
    {
        if (await IsDatabaseOnVersion("0.0.0.39"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 39,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 40 adds MonitorIn and MonitorOut flags to _Settings, and sets each to false right after
    /// its ALTER.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_40()
    {
        if (await IsDatabaseOnVersion("0.0.0.40"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 40,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MonitorIn BOOLEAN;");
            await task;
            task = _database.ExecuteAsync("UPDATE _Settings SET MonitorIn = false;");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MonitorOut BOOLEAN;");
            await task;
            task = _database.ExecuteAsync("UPDATE _Settings SET MonitorOut = false;");
            await task;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 41 adds MonitorInCount and MonitorOutCount and sets both to 5 on every settings row.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_41()
{
    if (await IsDatabaseOnVersion("0.0.0.41"))
    {
        var version = new DatabaseVersion
        {
            DatabaseNumber = 0,
            MajorVersion = 0,
            MinorVersion = 0,
            HotfixVersion = 41,
            UpgradeDate = DateTime.Now
        };
        await UpgradeDatabase(version);
        await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MonitorInCount INTEGER;");
        await _database.ExecuteAsync("UPDATE _Settings SET MonitorInCount = 5;");
        await _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MonitorOutCount INTEGER;");
        await _database.ExecuteAsync("UPDATE _Settings SET MonitorOutCount = 5;");
        return true;
    }
    return false;
}

    /// <summary>
    /// Step 42 adds UsedbyStable and UsedbyClient integer columns to _Plugins. They are set with 0
    /// and false respectively, and SQLite stores both as 0, so every existing plugin starts with 0
    /// in both.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_42()
    {
        if (await IsDatabaseOnVersion("0.0.0.42"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 42,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);

            Task task = _database.ExecuteAsync("ALTER TABLE _Plugins ADD COLUMN UsedbyStable integer;");
            await task;
            task = _database.ExecuteAsync("UPDATE _Plugins SET UsedbyStable = 0;");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Plugins ADD COLUMN UsedbyClient integer;");
            await task;
            task = _database.ExecuteAsync("UPDATE _Plugins SET UsedbyClient = false;");
            await task;

            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 43 creates _WeighingStation with a name, net and gross weights, over and under
    /// tolerances, and a foreign key to _StoreLocations, the table rebuilt in step 14. The type
    /// name Number gives these weight columns numeric affinity in SQLite.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_43()
    {
        if (await IsDatabaseOnVersion("0.0.0.43"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 43,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            Task task = _database.ExecuteAsync("CREATE TABLE _WeighingStation ( " +
                                            "Id integer primary key autoincrement not null, " +
                                            "Name varchar(100)," +
                                            "NetWeight Number, " +
                                            "GrossWeight Number, " +
                                            "TolleranceOverWeight Number, " +
                                            "TolleranceUnderWeight Number, " +
                                            "_StoreLocation integer, " +
                                            "foreign key(_StoreLocation) references _StoreLocations(Id));");
            await task;

            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 44 adds MaximumInventory to _Product and sets it to 0 for every product. Step 45
    /// repeats this behind a column check, so it works whether or not step 44 ran.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_44()
    {
        if (await IsDatabaseOnVersion("0.0.0.44"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 44,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);

            Task task = _database.ExecuteAsync("ALTER TABLE _Product ADD COLUMN MaximumInventory integer;");
            await task;
            task = _database.ExecuteAsync("UPDATE _Product SET MaximumInventory = 0;");
            await task;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 45 adds MaximumInventory only when it is missing, and in both cases then resets it to 0
    /// for every product.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_45()
    {
        if (await IsDatabaseOnVersion("0.0.0.45"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 45,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);

            // Because the task starts as Task.CompletedTask, the await after the check finishes at
            // once when the column exists. For example, after step 44, ColumnExistsAsync returns
            // true, no ALTER is issued, and only the UPDATE runs.
            Task task = Task.CompletedTask;
            if (!await ColumnExistsAsync("_Product", "MaximumInventory"))
                task = _database.ExecuteAsync("ALTER TABLE _Product ADD COLUMN MaximumInventory integer;");
            await task;
            task = _database.ExecuteAsync("UPDATE _Product SET MaximumInventory = 0;");
            await task;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 46 adds a Method integer to _WeighingStation and sets it to 0 on existing stations.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_46()
    {
        if (await IsDatabaseOnVersion("0.0.0.46"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 46,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);

            Task task = _database.ExecuteAsync("ALTER TABLE _WeighingStation ADD COLUMN Method integer;");
            await task;
            task = _database.ExecuteAsync("UPDATE _WeighingStation SET Method = 0;");
            await task;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 47 adds EnableMainWorkplace and sets it to 0. Step 77 reads this flag to decide whether
    /// to write a type 2 printer record.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_47()
    {
        if (await IsDatabaseOnVersion("0.0.0.47"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 47,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);

            Task task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN EnableMainWorkplace BOOLEAN;");
            await task;
            task = _database.ExecuteAsync("UPDATE _Settings SET EnableMainWorkplace = 0;");
            await task;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 48 adds six ExtraField text columns to _LocalizeMessages. Each defaults to an empty
    /// string, so existing rows read '' rather than NULL. The method returns true in either branch.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_48()
    {
        if (await IsDatabaseOnVersion("0.0.0.48"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 48,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _LocalizeMessages ADD COLUMN ExtraField1 VarChar(500) DEFAULT '';");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _LocalizeMessages ADD COLUMN ExtraField2 VarChar(500) DEFAULT '';");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _LocalizeMessages ADD COLUMN ExtraField3	VarChar(500) DEFAULT '';");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _LocalizeMessages ADD COLUMN ExtraField4	VarChar(500) DEFAULT '';");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _LocalizeMessages ADD COLUMN ExtraField5	VarChar(500) DEFAULT '';");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _LocalizeMessages ADD COLUMN ExtraField6	VarChar(500) DEFAULT '';");
            await task;
        }
        return true;
    }
    /// <summary>
    /// Step 49 adds MailSmtpRequiresAuthentication with DEFAULT 0.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_49()
    {
        if (await IsDatabaseOnVersion("0.0.0.49"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 49,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            // DEFAULT 0 gives existing settings rows 0 in the new flag without a separate UPDATE,
            // unlike the steps that run an ALTER and then an UPDATE.
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MailSmtpRequiresAuthentication BOOLEAN DEFAULT 0;");
            await task;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 50 adds TestModeServer, which defaults to 0, and two URL columns, TestModeServerUrl and
    /// TestModeModelUrl, that start as NULL.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_50()
    {
        if (await IsDatabaseOnVersion("0.0.0.50"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 50,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN TestModeServer BOOLEAN DEFAULT 0;");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN TestModeServerUrl VARCHAR(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN TestModeModelUrl VARCHAR(100);");
            await task;

            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 51 adds MaximumInstances and sets it to 1 on every settings row.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_51()
    {
        if (await IsDatabaseOnVersion("0.0.0.51"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 51,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            // The column has no default, so existing rows get their 1 only from the UPDATE that
            // follows. Rows inserted later without a value would hold NULL.
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MaximumInstances INTEGER;");
            await task;
            Task task2 = _database.ExecuteAsync("UPDATE _Settings SET MaximumInstances = 1;");
            await task2;


            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 52 adds MailScheduleCron with a DEFAULT clause. The existing row reads that schedule
    /// string, and so does any row inserted later without a value.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_52()
    {
        if (await IsDatabaseOnVersion("0.0.0.52"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 52,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MailScheduleCron VarChar(100) DEFAULT '5 1 1 1 1';");
            await task;


            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 53 adds two VarChar(100) columns to _Settings, an installation path and a profile id,
    /// both NULL at first.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_53()
    {
        if (await IsDatabaseOnVersion("0.0.0.53"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 53,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MollieInstallationPath VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MollieProfileId VarChar(100);");
            await task;


            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 54 adds an API key column and an installed flag beside step 53's columns, both NULL on
    /// the existing row.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_54()
    {
        if (await IsDatabaseOnVersion("0.0.0.54"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 54,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MollieApiKey VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MollieInstalled BOOLEAN;");
            await task;


            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 55 adds DocumentPath and DocumentPassword to _DocumentTypes, so that table must already
    /// exist here. Step 76 later creates the table only if it is missing.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_55()
    {
        if (await IsDatabaseOnVersion("0.0.0.55"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 55,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _DocumentTypes ADD COLUMN DocumentPath VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _DocumentTypes ADD COLUMN DocumentPassword VarChar(100);");
            await task;


            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 56 rebuilds _InventoryAdjustmentCode, discarding its rows, with a code, description,
    /// type, group and five trigger flags.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_56()
    {
        if (await IsDatabaseOnVersion("0.0.0.56"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 56,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            // IF EXISTS lets the rebuild run on a database where the table was never created.
            Task<int> task = _database.ExecuteAsync("DROP TABLE IF EXISTS _InventoryAdjustmentCode;");
            await task;
            // Group is quoted because GROUP is an SQL keyword and would otherwise break the CREATE
            // statement.
            task = _database.ExecuteAsync("CREATE TABLE _InventoryAdjustmentCode ( " +
                                "Id integer primary key autoincrement not null, " +
                                "Code varchar(50), " +
                                "Description varchar(100), " +
                                "Type integer, " +
                                "\"Group\" varchar(25), " +
                                "TriggerOrder bit, " +
                                "TriggerOrderLine bit, " +
                                "TriggerPicking bit, " +
                                "TriggerNok bit, " +
                                "TriggerReservation bit); ");
            await task;

            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 57 seeds three adjustment codes with fixed ids 77, 78 and 79, using INSERT ... SELECT
    /// with ON CONFLICT(Id) DO UPDATE. A new id is inserted, and an existing id has every listed
    /// column overwritten from the excluded row. Running it twice still leaves the same three rows,
    /// not duplicates. The Group column is not listed, so newly inserted rows hold NULL there.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_57()
    {
        if (await IsDatabaseOnVersion("0.0.0.57"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 57,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            // The column list uses a different order from the table definition, so values follow
            // this list. For id 77 that means Type 1, TriggerReservation 1, TriggerNok 1, and
            // false for TriggerPicking, TriggerOrderLine and TriggerOrder.
            Task<int> task = _database.ExecuteAsync("INSERT INTO _InventoryAdjustmentCode (Id, Code , Description, Type, TriggerReservation, TriggerNok, TriggerPicking, TriggerOrderLine, TriggerOrder) SELECT 77, '10D21', 'DEBIT 10% REF CONT', 1, 1, 1, false, false, false " +
                                " ON CONFLICT(Id) DO UPDATE SET Code = excluded.Code, Description = excluded.Description, Type = excluded.Type, " +
                                " TriggerReservation = excluded.TriggerReservation, TriggerNok = excluded.TriggerNok, TriggerPicking = excluded.TriggerPicking, " +
                                " TriggerOrderLine = excluded.TriggerOrderLine, TriggerOrder = excluded.TriggerOrder;");
            await task;
            // For example, if id 78 already holds other values, after this statement it has Code
            // '22D1', Type 1, TriggerReservation and TriggerNok true, and the other three triggers
            // false. Id 79 below instead gets Type 2 with TriggerReservation and TriggerPicking
            // true.
            task = _database.ExecuteAsync("INSERT INTO _InventoryAdjustmentCode (Id, Code , Description, Type, TriggerReservation, TriggerNok, TriggerPicking, TriggerOrderLine, TriggerOrder) SELECT 78, '22D1', 'DEBIT 2% REF OPENBOEKEN', 1, true, true, false, false, false " +
                                " ON CONFLICT(Id) DO UPDATE SET Code = excluded.Code, Description = excluded.Description, Type = excluded.Type, " +
                                " TriggerReservation = excluded.TriggerReservation, TriggerNok = excluded.TriggerNok, TriggerPicking = excluded.TriggerPicking, " +
                                " TriggerOrderLine = excluded.TriggerOrderLine, TriggerOrder = excluded.TriggerOrder;");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _InventoryAdjustmentCode (Id, Code , Description, Type, TriggerReservation, TriggerNok, TriggerPicking, TriggerOrderLine, TriggerOrder) SELECT 79, '25C1', 'CREDIT GEREED PRODUCT', 2, true, false, true, false, false " +
                                " ON CONFLICT(Id) DO UPDATE SET Code = excluded.Code, Description = excluded.Description, Type = excluded.Type, " +
                                " TriggerReservation = excluded.TriggerReservation, TriggerNok = excluded.TriggerNok, TriggerPicking = excluded.TriggerPicking, " +
                                " TriggerOrderLine = excluded.TriggerOrderLine, TriggerOrder = excluded.TriggerOrder;");
            await task;


            return true;
        }
        return false;
    }


    private async Task<bool> UpgradeFrom0_0_0_58()
    {
        if (await IsDatabaseOnVersion("0.0.0.58"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 58,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);

            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN EnableInvoicingAfterOrder BOOLEAN;");
            await task;
            Task task2 = _database.ExecuteAsync("UPDATE _Settings SET EnableInvoicingAfterOrder = false;");
            await task2;


            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 59 rebuilds _InventoryAdjustmentCode again, without Group and with TraceStart, TraceEnd
    /// and Sorter added. The drop removes the three codes seeded in step 57, and step 60 seeds
    /// codes again into the new layout.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_59()
    {
        if (await IsDatabaseOnVersion("0.0.0.59"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 59,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("DROP TABLE IF EXISTS _InventoryAdjustmentCode;");
            await task;
            task = _database.ExecuteAsync("CREATE TABLE _InventoryAdjustmentCode ( " +
                                "Id integer primary key autoincrement not null, " +
                                "Code varchar(50), " +
                                "Description varchar(100), " +
                                "Type integer, " +
                                "TraceStart varchar(25), " +
                                "TraceEnd varchar(25), " +
                                "Sorter integer, " +
                                "TriggerOrder bit, " +
                                "TriggerOrderLine bit, " +
                                "TriggerPicking bit, " +
                                "TriggerNok bit, " +
                                "TriggerReservation bit); ");
            await task;

            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 60 upserts ids 55, 78 and 79 with a trace range and a sort position, using the same ON
    /// CONFLICT(Id) pattern as step 57. The trigger columns are not listed, so a newly inserted row
    /// holds NULL in all five. On a conflict the triggers keep their current values, because the
    /// update touches only the listed columns.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_60()
    {
        if (await IsDatabaseOnVersion("0.0.0.60"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 60,
                UpgradeDate = DateTime.Now
            };
            await UpgradeDatabase(version);
            // For example, id 55 gets Type 1, TraceStart '102', TraceEnd '199' and Sorter 2. Id 79
            // gets Type 2, a trace range of '1' to '1' and Sorter 3.
            Task<int> task = _database.ExecuteAsync("INSERT INTO _InventoryAdjustmentCode (Id, Code , Description, Type, TraceStart, TraceEnd, Sorter) SELECT 55, '10D9', 'DEBIT 10% MAG VEH %', 1, '102', '199', 2 " +
                                                      " ON CONFLICT(Id) DO UPDATE SET Code = excluded.Code, Description = excluded.Description, Type = excluded.Type, " +
                                                      " TraceStart = excluded.TraceStart, TraceEnd = excluded.TraceEnd, Sorter = excluded.Sorter;");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _InventoryAdjustmentCode (Id, Code , Description, Type, TraceStart, TraceEnd, Sorter) SELECT 78, '22D1', 'DEBIT 2% REF OPENBOEKEN', 1, '202', '299', 6 " +
                                                      " ON CONFLICT(Id) DO UPDATE SET Code = excluded.Code, Description = excluded.Description, Type = excluded.Type, " +
                                                      " TraceStart = excluded.TraceStart, TraceEnd = excluded.TraceEnd, Sorter = excluded.Sorter;");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _InventoryAdjustmentCode (Id, Code , Description, Type, TraceStart, TraceEnd, Sorter) SELECT 79, '25C1', 'CREDIT GEREED PRODUCT', 2, '1', '1', 3 " +
                                                      " ON CONFLICT(Id) DO UPDATE SET Code = excluded.Code, Description = excluded.Description, Type = excluded.Type, " +
                                                      " TraceStart = excluded.TraceStart, TraceEnd = excluded.TraceEnd, Sorter = excluded.Sorter;");
            await task;
            return true;
        }
        return false;
    }

    /// <summary>
    /// TestMode settings in settings
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_61()
    {
        // Step 61 adds TestModeClient with DEFAULT 0 and records the version only after the ALTER
        // succeeds, so a failing ALTER leaves the stored version unchanged. Steps 62, 65, 71 and
        // 72 use the same order.
        if (await IsDatabaseOnVersion("0.0.0.61"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 61,
                UpgradeDate = DateTime.Now
            };
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN TestModeClient BOOLEAN DEFAULT 0;");
            await task;
            await UpgradeDatabase(version);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 62 adds four printer and document name columns for each of withdrawal, supply, transfer
    /// and return, sixteen in all, each NULL at first. They match the four columns step 27 added
    /// for the default flow. The version row is written last.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_62()
    {
        if (await IsDatabaseOnVersion("0.0.0.62"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 62,
                UpgradeDate = DateTime.Now
            };
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN WithdrawalPrinterName VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN WithdrawalDocumentName VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN WithdrawalPackDocumentName VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN WithdrawalCompanyDocumentName VarChar(100);");
            await task;

            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN SupplyPrinterName VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN SupplyDocumentName VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN SupplyPackDocumentName VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN SupplyCompanyDocumentName VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN TransferPrinterName VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN TransferDocumentName VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN TransferPackDocumentName VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN TransferCompanyDocumentName VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN ReturnPrinterName VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN ReturnDocumentName VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN ReturnPackDocumentName VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN ReturnCompanyDocumentName VarChar(100);");
            await task;
            await UpgradeDatabase(version);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Carries the settings language from step 63 to step 64. Step 63 reads it before dropping the
    /// Language column, and step 64 writes it back after SetLanguageDefaults. The value lives only
    /// in this instance's memory, so step 64 gets it only when step 63 ran earlier on the same
    /// DatabaseEngine. Step 64 sets it back to null afterwards.
    /// </summary>
    private string oldLanguage;//Make temp storage for old language

    /// <summary>
    /// Step 63 converts the language settings to locale codes such as 'nl-NL'. It saves the old
    /// Language of settings row 1 and drops Language, then re-adds it with a default. It adds a
    /// Language column to _LocalizeMessages, makes sure the three menu language columns exist and
    /// sets them, then empties _LocalizeMessages. The version is recorded both before and after
    /// this work.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_63()
    {
        if (await IsDatabaseOnVersion("0.0.0.63"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 63,
                UpgradeDate = DateTime.Now
            };

            await UpgradeDatabase(version);

            // Only the row with Id 1 is read. If no such row exists, ExecuteScalarAsync yields
            // null for a string.
            oldLanguage = await _database.ExecuteScalarAsync<string>("SELECT `Language` FROM _Settings WHERE Id = 1;");
            // DROP COLUMN followed by ADD COLUMN replaces the VARCHAR(20) column from step 24.
            // Afterwards every settings row reads the default 'nl-NL' until step 64 restores the
            // saved value.
            var task = _database.ExecuteAsync("ALTER TABLE _Settings DROP COLUMN Language;");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN Language VarChar(5) DEFAULT 'nl-NL';");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _LocalizeMessages ADD COLUMN Language VarChar(5) DEFAULT 'nl-NL';");
            await task;
            task = _database.ExecuteAsync("UPDATE _LocalizeMessages SET Language = 'nl-NL';");
            await task;
            // The menu columns are added only when missing, because step 26 may already have
            // created them as VARCHAR(20). Either way the UPDATEs below overwrite their values, so
            // an old 'Nederlands' becomes 'nl-NL'.
            if (!await ColumnExistsAsync("_Settings", "MenuLanguage"))
            {
                task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MenuLanguage VarChar(5) DEFAULT 'nl-NL';");
                await task;
            }
            if (!await ColumnExistsAsync("_Settings", "MenuSetupLanguage"))
            {
                task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MenuSetupLanguage VarChar(5) DEFAULT 'nl-NL';");
                await task;
            }
            if (!await ColumnExistsAsync("_Settings", "MenuCalibrateLanguage"))
            {
                task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN MenuCalibrateLanguage VarChar(5) DEFAULT 'nl-NL';");
                await task;
            }
            task = _database.ExecuteAsync("UPDATE _Settings SET MenuLanguage = 'nl-NL';");
            await task;
            task = _database.ExecuteAsync("UPDATE _Settings SET MenuSetupLanguage = 'nl-NL';");
            await task;
            task = _database.ExecuteAsync("UPDATE _Settings SET MenuCalibrateLanguage = 'nl-NL';");
            await task;
            // Deletes every row of _LocalizeMessages but keeps the table and its new Language
            // column.
            task = _database.ExecuteAsync("DELETE FROM _LocalizeMessages;");
            await task;
            await UpgradeDatabase(version);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 64 calls SetLanguageDefaults(true) and records the version. It then writes the language
    /// saved by step 63 into settings row 1 and clears oldLanguage. The restore runs after
    /// SetLanguageDefaults, so whatever that call leaves in row 1's Language is replaced by the
    /// saved value.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_64()
    {
        if (await IsDatabaseOnVersion("0.0.0.64"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 64,
                UpgradeDate = DateTime.Now
            };
            //Need to setup default settings otherwise will be set to english
            await SetLanguageDefaults(true);
            await UpgradeDatabase(version);

            //Set Old language back in a second run
            var settings = await GetSettingsAsync();
            // The assignment changes only the in-memory settings object, which is not saved here.
            // The stored value comes from the UPDATE on the next line, where it is bound as a
            // parameter, so the text needs no quoting.
            settings.Language = oldLanguage;
            await _database.ExecuteAsync("UPDATE _Settings SET Language = ? WHERE Id = 1;", oldLanguage);
            oldLanguage = null;

            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 65 adds columns to _OrderDetail: two integer columns set to 0, four VarChar(100) text
    /// columns, and six ExtraField columns that default to an empty string. The version is recorded
    /// only after all of them succeed.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_65()
    {
        if (await IsDatabaseOnVersion("0.0.0.65"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 65,
                UpgradeDate = DateTime.Now
            };
            // The two integer columns get an explicit UPDATE to 0, and the ExtraField columns rely
            // on DEFAULT '' for existing rows. Installation, INITIALIZE, AccountNumber and
            // ExpensesCodes start as NULL.
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _OrderDetail ADD COLUMN BebouwdMagazijn integer;");
            await task;
            task = _database.ExecuteAsync("UPDATE _OrderDetail SET BebouwdMagazijn = 0;");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _OrderDetail ADD COLUMN BebouwdVehicle integer;");
            await task;
            task = _database.ExecuteAsync("UPDATE _OrderDetail SET BebouwdVehicle = 0;");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _OrderDetail ADD COLUMN Installation VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _OrderDetail ADD COLUMN INITIALIZE VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _OrderDetail ADD COLUMN AccountNumber VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _OrderDetail ADD COLUMN ExpensesCodes VarChar(100);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _OrderDetail ADD COLUMN ExtraField1 VarChar(500) DEFAULT '';");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _OrderDetail ADD COLUMN ExtraField2 VarChar(500) DEFAULT '';");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _OrderDetail ADD COLUMN ExtraField3 VarChar(500) DEFAULT '';");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _OrderDetail ADD COLUMN ExtraField4 VarChar(500) DEFAULT '';");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _OrderDetail ADD COLUMN ExtraField5 VarChar(500) DEFAULT '';");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _OrderDetail ADD COLUMN ExtraField6 VarChar(500) DEFAULT '';");
            await task;
            await UpgradeDatabase(version);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 66 records hotfix 66 and makes no schema change.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_66()
    {
        if (await IsDatabaseOnVersion("0.0.0.66"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 66,
                UpgradeDate = DateTime.Now
            };

            await UpgradeDatabase(version);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 67 adds APKNR1 and APKNR2 to _OrderDetail with no default, so they start as NULL. Step
    /// 68 adds the same names to _PickList with an empty-string default.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_67()
    {
        if (await IsDatabaseOnVersion("0.0.0.67"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 67,
                UpgradeDate = DateTime.Now
            };

            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _OrderDetail ADD COLUMN APKNR1 VarChar(50);");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _OrderDetail ADD COLUMN APKNR2 VarChar(50);");
            await task;

            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 68 adds APKNR1 and APKNR2 to _PickList, both defaulting to an empty string.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_68()
    {
        if (await IsDatabaseOnVersion("0.0.0.68"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 68,
                UpgradeDate = DateTime.Now
            };

            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _PickList ADD COLUMN APKNR1 VarChar(50) DEFAULT '';");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _PickList ADD COLUMN APKNR2 VarChar(50) DEFAULT '';");
            await task;

            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 69 adds an Options column to _OrderDetail that defaults to an empty string.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_69()
    {
        if (await IsDatabaseOnVersion("0.0.0.69"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 69,
                UpgradeDate = DateTime.Now
            };

            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _OrderDetail ADD COLUMN Options VarChar(100) DEFAULT '';");
            await task;

            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 70 adds five PlateRef columns to _PickList, each defaulting to an empty string.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_70()
    {
        if (await IsDatabaseOnVersion("0.0.0.70"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 70,
                UpgradeDate = DateTime.Now
            };

            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _PickList ADD COLUMN PlateRef1 VarChar(50) DEFAULT '';");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _PickList ADD COLUMN PlateRef2 VarChar(50) DEFAULT '';");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _PickList ADD COLUMN PlateRef3 VarChar(50) DEFAULT '';");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _PickList ADD COLUMN PlateRef4 VarChar(50) DEFAULT '';");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _PickList ADD COLUMN PlateRef5 VarChar(50) DEFAULT '';");
            await task;

            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 71 splits the adjustment-code triggers into withdrawal, supply and transfer variants.
    /// The order-line flag is copied into three new flags and then dropped. The Order, Picking and
    /// Nok flags are each renamed to a Withdrawal column and copied into new Supply and Transfer
    /// columns. Each new column gets DEFAULT 1 and is then overwritten from its source, so the
    /// default matters only for rows added later.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_71()
    {
        if (await IsDatabaseOnVersion("0.0.0.71"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 71,
                UpgradeDate = DateTime.Now
            };

            // The three plain-trigger columns are added before any copy so that the UPDATEs below
            // have a target.
            var sql = "ALTER TABLE _InventoryAdjustmentCode ADD COLUMN TriggerWithdrawal BOOLEAN DEFAULT 1;";
            var result = await _database.ExecuteAsync(sql);
            sql = "ALTER TABLE _InventoryAdjustmentCode ADD COLUMN TriggerSupply BOOLEAN DEFAULT 1;";
            result = await _database.ExecuteAsync(sql);
            sql = "ALTER TABLE _InventoryAdjustmentCode ADD COLUMN TriggerTransfer BOOLEAN DEFAULT 1;";
            result = await _database.ExecuteAsync(sql);

            // For example, a row with TriggerOrderLine 1 and TriggerOrder 0 ends with
            // TriggerWithdrawal, TriggerSupply and TriggerTransfer all 1. The same row ends with
            // TriggerWithdrawalOrder, TriggerSupplyOrder and TriggerTransferOrder all 0.
            sql = "UPDATE _InventoryAdjustmentCode SET TriggerWithdrawal = TriggerOrderLine; ";
            result = await _database.ExecuteAsync(sql);
            sql = "UPDATE _InventoryAdjustmentCode SET TriggerSupply = TriggerOrderLine";
            result = await _database.ExecuteAsync(sql);
            sql = "UPDATE _InventoryAdjustmentCode SET TriggerTransfer = TriggerOrderLine;";
            result = await _database.ExecuteAsync(sql);
            // TriggerOrderLine can be dropped only after the three copies above, because they read
            // from it.
            sql = "ALTER TABLE _InventoryAdjustmentCode DROP COLUMN TriggerOrderLine; ";
            result = await _database.ExecuteAsync(sql);

            // Renaming keeps the existing values in place, so the Order flag becomes the
            // withdrawal variant without a copy. The new supply and transfer columns are then
            // filled from it. The Picking and Nok groups below follow the same order.
            sql = "ALTER TABLE _InventoryAdjustmentCode RENAME COLUMN TriggerOrder TO TriggerWithdrawalOrder;";
            result = await _database.ExecuteAsync(sql);
            sql = "ALTER TABLE _InventoryAdjustmentCode ADD COLUMN TriggerSupplyOrder BOOLEAN DEFAULT 1;";
            result = await _database.ExecuteAsync(sql);
            sql = "ALTER TABLE _InventoryAdjustmentCode ADD COLUMN TriggerTransferOrder BOOLEAN DEFAULT 1;";
            result = await _database.ExecuteAsync(sql);
            sql = "UPDATE _InventoryAdjustmentCode SET TriggerSupplyOrder = TriggerWithdrawalOrder;";
            result = await _database.ExecuteAsync(sql);
            sql = "UPDATE _InventoryAdjustmentCode SET TriggerTransferOrder = TriggerWithdrawalOrder;";
            result = await _database.ExecuteAsync(sql);

            sql = "ALTER TABLE _InventoryAdjustmentCode RENAME COLUMN TriggerPicking TO TriggerWithdrawalPicking;";
            result = await _database.ExecuteAsync(sql);
            sql = "ALTER TABLE _InventoryAdjustmentCode ADD COLUMN TriggerSupplyPicking BOOLEAN DEFAULT 1;";
            result = await _database.ExecuteAsync(sql);
            sql = "ALTER TABLE _InventoryAdjustmentCode ADD COLUMN TriggerTransferPicking BOOLEAN DEFAULT 1;";
            result = await _database.ExecuteAsync(sql);
            sql = "UPDATE _InventoryAdjustmentCode SET TriggerSupplyPicking = TriggerWithdrawalPicking;";
            result = await _database.ExecuteAsync(sql);
            sql = "UPDATE _InventoryAdjustmentCode SET TriggerTransferPicking = TriggerWithdrawalPicking;";
            result = await _database.ExecuteAsync(sql);

            sql = "ALTER TABLE _InventoryAdjustmentCode RENAME COLUMN TriggerNok TO TriggerWithdrawalNok;";
            result = await _database.ExecuteAsync(sql);
            sql = "ALTER TABLE _InventoryAdjustmentCode ADD COLUMN TriggerSupplyNok BOOLEAN DEFAULT 1;";
            result = await _database.ExecuteAsync(sql);
            sql = "ALTER TABLE _InventoryAdjustmentCode ADD COLUMN TriggerTransferNok BOOLEAN DEFAULT 1;";
            result = await _database.ExecuteAsync(sql);
            sql = "UPDATE _InventoryAdjustmentCode SET TriggerSupplyNok = TriggerWithdrawalNok;";
            result = await _database.ExecuteAsync(sql);
            sql = "UPDATE _InventoryAdjustmentCode SET TriggerTransferNok = TriggerWithdrawalNok;";
            result = await _database.ExecuteAsync(sql);

            await UpgradeDatabase(version);


            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 72 drops _InventoryAdjustmentCode and recreates it with twelve trigger columns. They
    /// cover order, plain, Nok and picking, each for withdrawal, supply and transfer, declared as
    /// bit with no defaults. TriggerReservation is not among them. Every adjustment-code row,
    /// including those seeded or migrated earlier, is discarded. The version is recorded after the
    /// CREATE.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_72()
    {
        if (await IsDatabaseOnVersion("0.0.0.72"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 72,
                UpgradeDate = DateTime.Now
            };
            // IF EXISTS lets the rebuild run whatever state step 71 left the table in.
            Task<int> task = _database.ExecuteAsync("DROP TABLE IF EXISTS _InventoryAdjustmentCode;");
            await task;
            task = _database.ExecuteAsync("CREATE TABLE _InventoryAdjustmentCode ( " +
                                "Id integer primary key autoincrement not null, " +
                                "Code varchar(50), " +
                                "Description varchar(100), " +
                                "Type integer, " +
                                "TraceStart varchar(25), " +
                                "TraceEnd varchar(25), " +
                                "Sorter integer, " +
                                "TriggerWithdrawalOrder bit, " +
                                "TriggerSupplyOrder bit, " +
                                "TriggerTransferOrder bit, " +
                                "TriggerWithdrawal bit, " +
                                "TriggerSupply bit, " +
                                "TriggerTransfer bit, " +
                                "TriggerWithdrawalNok bit, " +
                                "TriggerSupplyNok bit, " +
                                "TriggerTransferNok bit, " +
                                "TriggerWithdrawalPicking bit, " +
                                "TriggerSupplyPicking bit, " +
                                "TriggerTransferPicking bit); ");
            await task;

            await UpgradeDatabase(version);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 73 adds EnableAsyncAwait and sets it to false on every settings row.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_73()
    {
        if (await IsDatabaseOnVersion("0.0.0.73"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 73,
                UpgradeDate = DateTime.Now
            };

            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN EnableAsyncAwait BOOLEAN;");
            await task;
            task = _database.ExecuteAsync("UPDATE _Settings  SET EnableAsyncAwait = false;");
            await task;

            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 74 adds a nullable _DocumentType integer to _Mail, following the underscore naming of
    /// the other id columns.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_74()
    {
        if (await IsDatabaseOnVersion("0.0.0.74"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 74,
                UpgradeDate = DateTime.Now
            };

            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Mail ADD COLUMN _DocumentType integer;");
            await task;

            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 75 adds BarcodeDocument to _Settings. Step 77 fills it with '7', a _DocumentTypes id,
    /// when it is empty.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_75()
    {
        if (await IsDatabaseOnVersion("0.0.0.75"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 75,
                UpgradeDate = DateTime.Now
            };

            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN BarcodeDocument VarChar(100);");
            await task;

            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 76 moves printer documents into _DocumentTypes. It creates that table if needed and
    /// inserts three document types with ids 5, 6 and 7. It then drops the _Printer.Documents
    /// column and rewrites _Printer.DocumentName from a file name to the matching id as text. The
    /// plain INSERTs fail if any of those ids already exists, because Id is the primary key.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_76()
    {
        if (await IsDatabaseOnVersion("0.0.0.76"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 76,
                UpgradeDate = DateTime.Now
            };

            await UpgradeDatabase(version);
            // IF NOT EXISTS keeps the table and its rows when an earlier step already created it,
            // so only the three new rows are added.
            Task<int> task = _database.ExecuteAsync("CREATE TABLE IF NOT EXISTS _DocumentTypes ( " +
                                "Id integer primary key autoincrement not null, " +
                                "Description Text, " +
                                "Document Text, " +
                                "FontName Text, " +
                                "DefaultStart Varchar(25)); ");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _DocumentTypes (Id, Description, Document, FontName, DefaultStart) " +
                "SELECT 5, 'StickersStart1', 'Zebra_Format_Etiket_sticker_start.txt', 'zebraFont', '8866'; ");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _DocumentTypes (Id, Description, Document, FontName, DefaultStart) " +
                "SELECT 6, 'StickersPrognose2025', 'Zebra_Format_Etiket_sticker.txt', 'zebraFont', '8900'; ");
            await task;
            task = _database.ExecuteAsync("INSERT INTO _DocumentTypes (Id, Description, Document, FontName, DefaultStart) " +
                "SELECT 7, 'AutogedragenVerpakkingen', 'Zebra_Format_Etiket_sticker_FDB.txt', 'zebraFont', '8866'; ");
            await task;

            // The UPDATEs match exact file names, so a printer that points at any other document
            // keeps its DocumentName. For example, a printer whose DocumentName is the file
            // inserted as id 6 ends with '6'.
            await _database.ExecuteAsync("ALTER TABLE _Printer DROP COLUMN Documents;");
            await _database.ExecuteAsync("UPDATE _Printer SET DocumentName = '5' WHERE DocumentName = 'Zebra_Format_Etiket_sticker_start.txt';");
            await _database.ExecuteAsync("UPDATE _Printer SET DocumentName = '6' WHERE DocumentName = 'Zebra_Format_Etiket_sticker.txt';");
            await _database.ExecuteAsync("UPDATE _Printer SET DocumentName = '7' WHERE DocumentName = 'Zebra_Format_Etiket_sticker_FDB.txt';");

            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 77 sets BarcodeDocument to '7', the id inserted by step 76, when it is empty. Then,
    /// when EnableMainWorkplace is true and LablePrinter is set, it writes a type 2 printer record
    /// for that label printer.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_77()
    {
        if (await IsDatabaseOnVersion("0.0.0.77"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 77,
                UpgradeDate = DateTime.Now
            };

            await UpgradeDatabase(version);
            // The settings are read after the version is recorded, and the BarcodeDocument column
            // exists here since step 75.
            var settings = await GetSettingsAsync();
            if (settings.BarcodeDocument == null || settings.BarcodeDocument.Length == 0)
            {
                settings.BarcodeDocument = "7";
                await SetSettingsAsync(settings);
            }

            // The null check followed by == true means that both NULL and false skip the printer
            // setup.
            if (settings.EnableMainWorkplace != null && settings.EnableMainWorkplace == true && settings.LablePrinter != null) 
            {
                // The printer is looked up by name, or created when none matches, and then given
                // type 2 and the barcode document. When a type 2 printer already exists, its Id is
                // copied onto the object passed to SetPrinterAsync. For example, with a type 2
                // printer of Id 3 and a named printer of Id 5, the object saved carries Id 3 and
                // the label printer's name.
                Printer warehousePrinter = await GetPrinterByTypeAsync(2);

                Printer printer = await GetPrinterByNameAsync(settings.LablePrinter);
                if(printer == null)
                {
                    printer = new Printer();
                }
                printer.PrinterName = settings.LablePrinter;
                printer.PrinterType = 2;
                // DocumentName takes BarcodeDocument, which holds '7' at this point unless a
                // non-empty value was already stored.
                printer.DocumentName = settings.BarcodeDocument;
                if(warehousePrinter != null) 
                {
                    printer.Id = warehousePrinter.Id;
                }
                await SetPrinterAsync(printer);
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 78 inserts document type 8 with an empty DefaultStart. Like step 76, it uses a plain
    /// INSERT that fails if id 8 already exists.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_78()
    {
        if (await IsDatabaseOnVersion("0.0.0.78"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 78,
                UpgradeDate = DateTime.Now
            };

            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("INSERT INTO _DocumentTypes (Id, Description, Document, FontName, DefaultStart) " +
    "SELECT 8, 'BarcodeExport', 'BarcodeExport.txt', 'ZebraFont', ''; ");
            await task;

            return true;
        }
        return false;
    }
    

    /// <summary>
    /// Step 79 adds EnableDynamicViews and sets it to false on every settings row.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_79()
    {
        if (await IsDatabaseOnVersion("0.0.0.79"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 79,
                UpgradeDate = DateTime.Now
            };

            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN EnableDynamicViews BOOLEAN;");
            await task;
            task = _database.ExecuteAsync("UPDATE _Settings SET EnableDynamicViews = false;");
            await task;

            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 80 adds DailyOFCheckLog and sets it to 0. Step 81 sets it to 0 again without adding the
    /// column, so step 81 needs step 80 to have run.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_80()
    {
        if (await IsDatabaseOnVersion("0.0.0.80"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 80,
                UpgradeDate = DateTime.Now
            };

            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN DailyOFCheckLog BOOLEAN;");
            await task;
            task = _database.ExecuteAsync("UPDATE _Settings SET DailyOFCheckLog = 0;");
            await task;

            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 81 resets DailyOFCheckLog to 0 on every settings row and adds nothing.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_81()
    {
        if (await IsDatabaseOnVersion("0.0.0.81"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 81,
                UpgradeDate = DateTime.Now
            };

            await UpgradeDatabase(version);
            var task = _database.ExecuteAsync("UPDATE _Settings SET DailyOFCheckLog = 0;");
            await task;

            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 82 adds EPCType to _PrepareLoad and sets it to 0 on existing rows.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_82()
    {
        if (await IsDatabaseOnVersion("0.0.0.82"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 82,
                UpgradeDate = DateTime.Now
            };

            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _PrepareLoad ADD COLUMN EPCType integer;");
            await task;
            task = _database.ExecuteAsync("UPDATE _PrepareLoad SET EPCType = 0;");
            await task;

            return true;
        }
        return false;
    }
    /// <summary>
    /// Step 83 adds ShowPickSale and AutoCleanSale and sets both to 1 on every settings row, unlike
    /// most flags in these steps, which start at 0 or false.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_83()
    {
        if (await IsDatabaseOnVersion("0.0.0.83"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 83,
                UpgradeDate = DateTime.Now
            };

            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN ShowPickSale BOOLEAN;");
            await task;
            task = _database.ExecuteAsync("UPDATE _Settings SET ShowPickSale = 1;");
            await task;
            task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN AutoCleanSale BOOLEAN;");
            await task;
            task = _database.ExecuteAsync("UPDATE _Settings SET AutoCleanSale = 1;");
            await task;

            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 84 adds DefaultLang as VarChar(10) and sets it to 'nl' on every settings row. It sits
    /// beside the Language column that step 63 recreated with the default 'nl-NL'.
    /// </summary>
    private async Task<bool> UpgradeFrom0_0_0_84()
    {
        if (await IsDatabaseOnVersion("0.0.0.84"))
        {
            var version = new DatabaseVersion
            {
                DatabaseNumber = 0,
                MajorVersion = 0,
                MinorVersion = 0,
                HotfixVersion = 84,
                UpgradeDate = DateTime.Now
            };

            await UpgradeDatabase(version);
            Task<int> task = _database.ExecuteAsync("ALTER TABLE _Settings ADD COLUMN DefaultLang VarChar(10);");
            await task;
            task = _database.ExecuteAsync("UPDATE _Settings SET DefaultLang = 'nl';");
            await task;

            return true;
        }
        return false;
    }
    #endregion
}
