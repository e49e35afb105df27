/*
 * Creates and seeds a new SQLite database for the application. CreateDatabase opens its own
 * connection to AppConstants.DatabasePath, creates every table and one composite index, and writes
 * a version setting, a payment-processor setting and an audit entry. It then calls a chain of
 * private Populate methods that fill lookup tables with default rows through the shared _database
 * connection. Some seeders find rows written earlier by exact name, so the call order matters:
 * weapon types must precede calibers, and member categories need their membership types already
 * stored. A completion message is sent only after every step has finished without throwing.
 */
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Database.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// The constructor leaves this null. It must hold an open connection before CreateDatabase
        /// reaches its seeding steps, because the seeders read and write through it rather than
        /// through the local connection that CreateDatabase opens.
        /// </summary>
        private SQLiteAsyncConnection? _database;

        /// <summary>
        /// Does no work, so _database starts as null and no seeding can succeed until a connection
        /// is assigned.
        /// </summary>
        public DatabaseEngine()
        {
            
        }

        /// <summary>
        /// Builds the schema and the default data in a fixed order and returns true when it
        /// completes. It has no path that returns false, so any failure, such as a lookup that
        /// finds no row, surfaces as an exception and stops the remaining steps. Tables and rows
        /// written before the failure stay in place, because no enclosing transaction is used.
        /// CreateSystemAdministrator decides whether AddSystemAdministratorAccount runs with
        /// sysAdminPassword; when it is false, the password is ignored.
        /// </summary>
        public async Task<bool> CreateDatabase(bool CreateSystemAdministrator, string sysAdminPassword)
        {

            CreateLocalDatabaseFolder();

            // This local connection is separate from _database. The tables, the index, the two
            // settings and the audit row go through it, while every later seeding call uses
            // _database.
            var db = new SQLiteAsyncConnection(AppConstants.DatabasePath);
            // sqlite-net's CreateTableAsync creates the table for the model type if it does not
            // exist yet. Each model the seeders insert into needs its call in this list before its
            // rows can be stored.
            await db.CreateTableAsync<Setting>();
            await db.CreateTableAsync<Member>();
            await db.CreateTableAsync<MemberShipType>();
            await db.CreateTableAsync<MemberCategory>();
            await db.CreateTableAsync<Module>();
            await db.CreateTableAsync<UserRole>();
            await db.CreateTableAsync<UserAccount>();
            await db.CreateTableAsync<UserAccountRole>();
            await db.CreateTableAsync<LogonHistory>();
            await db.CreateTableAsync<AuditLogHistory>();
            await db.CreateTableAsync<PropertyDataType>();
            await db.CreateTableAsync<UserTagType>();
            await db.CreateTableAsync<UsersTag>();
            await db.CreateTableAsync<ContunieerlijkRecord>();
            await db.CreateTableAsync<City>();
            await db.CreateTableAsync<AttendanceStatusType>();
            await db.CreateTableAsync<WeaponType>();
            await db.CreateTableAsync<Caliber>();
            await db.CreateTableAsync<ShootingDisciplin>();
            await db.CreateTableAsync<MemberShootingDisciplin>();
            await db.CreateTableAsync<AcademicTitle>();
            await db.CreateTableAsync<SytarexTypes>();
            await db.CreateTableAsync<EligibilityForIOM>();
            await db.CreateTableAsync<WeaponTypeEligibilityCompetition>();
            //Payments
            await db.CreateTableAsync<PaymentCategory>();
            await db.CreateTableAsync<PaymentMonth>();
            await db.CreateTableAsync<PaymentProcessRun>();
            await db.CreateTableAsync<PaymentRecord>();
            //Competition
            await db.CreateTableAsync<Competition>();
            await db.CreateTableAsync<CompetitionEntryForm>();
            await db.CreateTableAsync<CompetitionDate>();
            await db.CreateTableAsync<Canteen>();
            await db.CreateTableAsync<CanteenItem>();
            await db.CreateTableAsync<CanteenOrderConfirmation>();
            await db.CreateTableAsync<CanteenOrderItem>();
            await db.CreateTableAsync<CanteenInkomsten>();
            await db.CreateTableAsync<CompetitionDateShootingDisciplin>();
            await db.CreateTableAsync<TblCompetitionLane>();
            await db.CreateTableAsync<CompetitionResult>();
            await db.CreateTableAsync<CompetitionType>();
            await db.CreateTableAsync<CompetitionSerie>();
            //Poort
            await db.CreateTableAsync<OptredenBinnenkomst>();


            // A composite index with MembersID as the leading column and no unique flag, so
            // duplicate pairs are allowed. Lookups by member alone, or by member and competition
            // date together, can use it. The table and column names are plain strings and must
            // match the CompetitionResult mapping exactly, or SQLite rejects the statement.
            await db.CreateIndexAsync("IX_CompetitionResult_MembersID_CompetitionDateID", "CompetitionResult", new[] { "MembersID", "CompetitionDateID" });



            // Sets the Database Version (should be equal (major.minor) to the software version)
            await db.InsertAsync(new Setting() { Key = AppConstants.DatabaseVersionKey, Value = AppConstants.VersionNumber }, objType: typeof(Setting));

            // IsPaymentProcessor? If this is set to True, it will indicate that this computer is the support computer.
            // If an other False, then this will indicate that this computer should not update Members and Payemnts.
            // And the Support Computer should serve the data
            await db.InsertAsync(new Setting() { Key = AppConstants.IsPaymentProcessor, Value = "1" }, objType:typeof(Setting));

            //Log a Message
            await db.InsertAsync(new AuditLogHistory() { Timestemp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ActionComment = $"Database created with version {AppConstants.VersionNumber}", CreateUser = "DatabaseEngine" }, objType: typeof(AuditLogHistory));

            // From here on the seeders use _database, not db. The settings and the audit row above
            // were written through db, and the audit timestamp uses a fixed-width, year-first
            // format, so such strings sort in time order as text.
            await PopulateTargets();
            await PopulateAttendanceStatusTypes();
            // Each category looks up a MemberShipType by exact name and dereferences the result,
            // so those membership type rows must already exist at this point.
            await PopulateMemberCategories();
            await PopulateUserRoles();
            if (CreateSystemAdministrator)
            {
                await AddSystemAdministratorAccount(sysAdminPassword);
            }
            // Must stay ahead of PopulateCaliberTypes, which looks up each weapon type by the
            // names stored here.
            await PopulateWeaponTypes();
            await PopulateCaliberTypes();
            await PopulateCanteen();
            await PopulateCanteenItems();
            await PopulateSytarexTypes();
            // Called without an argument, so defaultChosen is false and no tag type is stored as
            // default.
            await PopulateUserTagTypes();
            // Reached only after every seeding step has completed; the empty string is the message
            // payload.
            await MessageService.SendMessage(AppCommands.DatabaseInstallationComplete, string.Empty);


            return true;
        }

        /// <summary>
        /// Stores eight default calibers, each linked to a weapon type through that type's RowGuid
        /// saved as a string in WeaponTypeId. Each caliber runs its own FirstOrDefaultAsync query
        /// by exact weapon type name, so Worstolie and Langvuurwapen are each fetched three times.
        /// If a name has no row, the lookup yields null and reading RowGuid throws a
        /// NullReferenceException. Nothing is inserted in that case, because the rows are only
        /// collected in the list until the final InsertAllAsync.
        /// </summary>
        private async Task PopulateCaliberTypes()
        {
            // Only _database is checked. A null connection stops seeding here with a plain
            // Exception instead of failing inside the first query.
            if (_database == null) throw new Exception("Database file is not selected or open");
            var caliberTypes = new List<Caliber>();


            // The first three entries share the Worstolie weapon type. The name string must match
            // the one stored by PopulateWeaponTypes character for character.
            var caliber = new Caliber()
            {
                Name = "9 mm",
                WeaponTypeId = (await _database.Table<WeaponType>().FirstOrDefaultAsync(i => i.Name == "Worstolie")).RowGuid.ToString(),
            };
            caliberTypes.Add(caliber);

            caliber = new Caliber()
            {
                Name = ".45 ACP (11,43 x 23mm)",
                WeaponTypeId = (await _database.Table<WeaponType>().FirstOrDefaultAsync(i => i.Name == "Worstolie")).RowGuid.ToString(),
            };
            caliberTypes.Add(caliber);

            caliber = new Caliber()
            {
                Name = ".357 Mag (9.07 x 33mmR)",
                WeaponTypeId = (await _database.Table<WeaponType>().FirstOrDefaultAsync(i => i.Name == "Worstolie")).RowGuid.ToString(),
            };
            caliberTypes.Add(caliber);

            // The next three entries point to Langvuurwapen.
            caliber = new Caliber()
            {
                Name = ".223 Remington (5.7 x 43mm) / 5.56 x 45mm NATO",
                WeaponTypeId = (await _database.Table<WeaponType>().FirstOrDefaultAsync(i => i.Name == "Langvuurwapen")).RowGuid.ToString(),
            };
            caliberTypes.Add(caliber);

            caliber = new Caliber()
            {
                Name = ".30-06 (7.62 x 63mm)",
                WeaponTypeId = (await _database.Table<WeaponType>().FirstOrDefaultAsync(i => i.Name == "Langvuurwapen")).RowGuid.ToString(),
            };
            caliberTypes.Add(caliber);

            caliber = new Caliber()
            {
                Name = "7.62 x 51mm (30 THOMPSON)",
                WeaponTypeId = (await _database.Table<WeaponType>().FirstOrDefaultAsync(i => i.Name == "Langvuurwapen")).RowGuid.ToString(),
            };
            caliberTypes.Add(caliber);

            // The last two entries each have a weapon type of their own, Kleit kaliber and Grof of
            // klein kaliber.
            caliber = new Caliber()
            {
                Name = ".22 long rifle (.22 lr)",
                WeaponTypeId = (await _database.Table<WeaponType>().FirstOrDefaultAsync(i => i.Name == "Kleit kaliber")).RowGuid.ToString(),
            };
            caliberTypes.Add(caliber);

            caliber = new Caliber()
            {
                Name = "GK",
                WeaponTypeId = (await _database.Table<WeaponType>().FirstOrDefaultAsync(i => i.Name == "Grof of klein kaliber")).RowGuid.ToString(),
            };
            caliberTypes.Add(caliber);


            // All eight rows are written in one call, and objType tells sqlite-net which table
            // mapping to use for the list.
            await _database.InsertAllAsync(caliberTypes, objType: typeof(Caliber));
        }

        /// <summary>
        /// Takes its rows from the static SytarexTypes.DefaultTypes list rather than from literals
        /// here, so the default set is edited in that list.
        /// </summary>
        private async Task PopulateSytarexTypes()
        {
            if (_database == null) throw new Exception("Database file is not selected or open");
            // SaveSytarexTypes is called once per default entry with true as its second argument, so
            // each row is stored separately in the order of SytarexTypes.DefaultTypes.
            foreach (var sytarexType in SytarexTypes.DefaultTypes)
            {
                await SaveSytarexTypes(sytarexType, true);
            }
        }

        /// <summary>
        /// Inserts four weapon types one row at a time, each with the placeholder description
        /// "Description". Their names are the keys PopulateCaliberTypes searches for. Renaming one
        /// here without the same change there makes caliber seeding fail on a null lookup.
        /// </summary>
        private async Task PopulateWeaponTypes()
        {
            if (_database == null) throw new Exception("Database file is not selected or open");
            // One variable is reused for all four rows. Each InsertAsync is awaited before the
            // variable is replaced, so every insert receives its own object, stored in the order
            // Worstolie, Langvuurwapen, Kleit kaliber, Grof of klein kaliber.
            WeaponType weaponTypes = new WeaponType()
            {
                Name = "Worstolie",
                Description = "Description",
            };
            await _database.InsertAsync(weaponTypes, objType: typeof(WeaponType));

            weaponTypes = new WeaponType()
            {
                Name = "Langvuurwapen",
                Description = "Description",
            };
            await _database.InsertAsync(weaponTypes, objType: typeof(WeaponType));

            weaponTypes = new WeaponType()
            {
                Name = "Kleit kaliber",
                Description = "Description",
            };
            await _database.InsertAsync(weaponTypes, objType: typeof(WeaponType));

            weaponTypes = new WeaponType()
            {
                Name = "Grof of klein kaliber",
                Description = "Description",
            };
            await _database.InsertAsync(weaponTypes, objType: typeof(WeaponType));
        }

        /// <summary>
        /// Stores ten single-character tag types. Only the 'Y' entry takes its IsDefault flag from
        /// defaultChosen, and every other entry is stored with IsDefault false, so at most one
        /// default tag is created. There is no null check on _database here; with no connection,
        /// the InsertAllAsync call throws a NullReferenceException.
        /// </summary>
        private async Task PopulateUserTagTypes(bool defaultChosen = false)
        {
            List<UserTagType> userTags = new List<UserTagType>()
            {
                new UserTagType()
          {
              // Tag is a char literal. The ten letters Y, J, W, N, U, B, Z, S, X and A are all
              // distinct, so each letter maps to one description.
              Tag = 'Y',
              Description = "Enkel geldt voor Competities",
              IsDefault = defaultChosen,
          },
          new UserTagType()
          {
              Tag = 'J',
              Description = "Geldt voor Vereniging Activiteiten",
              IsDefault = false,
          },
          new UserTagType()
          {
              Tag = 'W',
              Description = "Wacht op Archivering of Afsluiting",
              IsDefault = false,
          },
          new UserTagType()
          {
              Tag = 'N',
              Description = "Niet meedoen Gesloten",
              IsDefault = false,
          },
          new UserTagType()
          {
              Tag = 'U',
              Description = "Tijdelijk uitgesloten",
              IsDefault = false,
          },
          new UserTagType()
          {
              Tag = 'B',
              Description = "Deelname aan Buitenbaan activiteiten",
              IsDefault = false,
          },
          new UserTagType()
          {
              Tag = 'Z',
              Description = "Interne Merker",
              IsDefault = false,
          },
          new UserTagType()
          {
              Tag = 'S',
              Description = "Sticky Member mag niet Gearched worden",
              IsDefault = false,
          },
          new UserTagType()
          {
              Tag = 'X',
              Description = "Aanwezigheidscontrole to doen",
              IsDefault = false,
          },
            new UserTagType()
          {
              Tag = 'A',
              Description = "Arbitration Panel",
              IsDefault = false,
          },
        };

            await _database.InsertAllAsync(userTags, objType: typeof(UserTagType));
        }

        /// <summary>
        /// Stores eight roles. Permissions cover ten areas (Competition, Members, Bars, Targets,
        /// Hardware, Betalingen, EditTable, Polls, Reports, LogToFile), each with View, Modify,
        /// Add, Delete and Print flags, plus a Poort area that only the Poort role sets. Flags not
        /// named in an initializer keep the model's default. IsAdmin is true only for System
        /// Administrator, Administrator and Sub Administrator.
        /// </summary>
        private async Task PopulateUserRoles()
        {
            // Viewer gets View on the ten areas only. Resetting, System Administrator and
            // Administrator set every flag on all ten areas, with Resetting differing by IsAdmin
            // false. Sub Administrator keeps only View on Polls and Reports. Kantine gets full
            // rights on Competition, Bars, EditTable and LogToFile. Poort adds full Poort rights
            // to View everywhere. Analyst gets full rights on EditTable, Reports and LogToFile.
            var userAccountRoles = new List<UserRole>()
            {
                new UserRole() { Name = "Viewer", Description = "A minimal requirement to browse, display and view but not modify or delete anything", IsAdmin = false,
                    PermissionCompetition_View = true,
                    PermissionMembers_View = true, PermissionBars_View = true, PermissionTargets_View = true, PermissionHardware_View = true, PermissionBetalingen_View = true,
                    PermissionEditTable_View = true, PermissionPolls_View = true,  PermissionReports_View = true, PermissionLogToFile_View = true,
                },
                new UserRole() { Name = "Resetting", Description = "Resetting a Password for a User Account", IsAdmin = false,
                    PermissionCompetition_View = true, PermissionCompetition_Modify = true, PermissionCompetition_Add = true, PermissionCompetition_Delete = true, PermissionCompetition_Print = true,
                    PermissionMembers_View = true, PermissionMembers_Modify = true, PermissionMembers_Add = true, PermissionMembers_Delete = true, PermissionMembers_Print = true,
                    PermissionBars_View = true, PermissionBars_Modify = true, PermissionBars_Add = true, PermissionBars_Delete = true, PermissionBars_Print = true,
                    PermissionTargets_View = true, PermissionTargets_Modify = true, PermissionTargets_Add = true, PermissionTargets_Delete = true, PermissionTargets_Print = true,
                    PermissionHardware_View = true, PermissionHardware_Modify = true, PermissionHardware_Add = true, PermissionHardware_Delete = true, PermissionHardware_Print = true,
                    PermissionBetalingen_View = true, PermissionBetalingen_Modify = true, PermissionBetalingen_Add = true, PermissionBetalingen_Delete = true, PermissionBetalingen_Print = true,
                    PermissionEditTable_View = true, PermissionEditTable_Modify = true, PermissionEditTable_Add = true, PermissionEditTable_Delete = true, PermissionEditTable_Print = true,
                    PermissionPolls_View = true, PermissionPolls_Modify = true, PermissionPolls_Add = true, PermissionPolls_Delete = true, PermissionPolls_Print = true,
                    PermissionReports_View = true, PermissionReports_Modify = true, PermissionReports_Add = true, PermissionReports_Delete = true, PermissionReports_Print = true,
                    PermissionLogToFile_View = true, PermissionLogToFile_Modify = true, PermissionLogToFile_Add = true, PermissionLogToFile_Delete = true, PermissionLogToFile_Print = true,
                },
                new UserRole() { Name = "System Administrator", Description = "Can Act like an Admin. System Administrator Accounts are not bound to the Restristions", IsAdmin = true,
                    PermissionCompetition_View = true, PermissionCompetition_Modify = true, PermissionCompetition_Add = true, PermissionCompetition_Delete = true, PermissionCompetition_Print = true,
                    PermissionMembers_View = true, PermissionMembers_Modify = true, PermissionMembers_Add = true, PermissionMembers_Delete = true, PermissionMembers_Print = true,
                    PermissionBars_View = true, PermissionBars_Modify = true, PermissionBars_Add = true, PermissionBars_Delete = true, PermissionBars_Print = true,
                    PermissionTargets_View = true, PermissionTargets_Modify = true, PermissionTargets_Add = true, PermissionTargets_Delete = true, PermissionTargets_Print = true,
                    PermissionHardware_View = true, PermissionHardware_Modify = true, PermissionHardware_Add = true, PermissionHardware_Delete = true, PermissionHardware_Print = true,
                    PermissionBetalingen_View = true, PermissionBetalingen_Modify = true, PermissionBetalingen_Add = true, PermissionBetalingen_Delete = true, PermissionBetalingen_Print = true,
                    PermissionEditTable_View = true, PermissionEditTable_Modify = true, PermissionEditTable_Add = true, PermissionEditTable_Delete = true, PermissionEditTable_Print = true,
                    PermissionPolls_View = true, PermissionPolls_Modify = true, PermissionPolls_Add = true, PermissionPolls_Delete = true, PermissionPolls_Print = true,
                    PermissionReports_View = true, PermissionReports_Modify = true, PermissionReports_Add = true, PermissionReports_Delete = true, PermissionReports_Print = true,
                    PermissionLogToFile_View = true, PermissionLogToFile_Modify = true, PermissionLogToFile_Add = true, PermissionLogToFile_Delete = true, PermissionLogToFile_Print = true,
                },
                new UserRole() { Name = "Administrator", Description = "Can Act like an Admin", IsAdmin = true,
                    PermissionCompetition_View = true, PermissionCompetition_Modify = true, PermissionCompetition_Add = true, PermissionCompetition_Delete = true, PermissionCompetition_Print = true,
                    PermissionMembers_View = true, PermissionMembers_Modify = true, PermissionMembers_Add = true, PermissionMembers_Delete = true, PermissionMembers_Print = true,
                    PermissionBars_View = true, PermissionBars_Modify = true, PermissionBars_Add = true, PermissionBars_Delete = true, PermissionBars_Print = true,
                    PermissionTargets_View = true, PermissionTargets_Modify = true, PermissionTargets_Add = true, PermissionTargets_Delete = true, PermissionTargets_Print = true,
                    PermissionHardware_View = true, PermissionHardware_Modify = true, PermissionHardware_Add = true, PermissionHardware_Delete = true, PermissionHardware_Print = true,
                    PermissionBetalingen_View = true, PermissionBetalingen_Modify = true, PermissionBetalingen_Add = true, PermissionBetalingen_Delete = true, PermissionBetalingen_Print = true,
                    PermissionEditTable_View = true, PermissionEditTable_Modify = true, PermissionEditTable_Add = true, PermissionEditTable_Delete = true, PermissionEditTable_Print = true,
                    PermissionPolls_View = true, PermissionPolls_Modify = true, PermissionPolls_Add = true, PermissionPolls_Delete = true, PermissionPolls_Print = true,
                    PermissionReports_View = true, PermissionReports_Modify = true, PermissionReports_Add = true, PermissionReports_Delete = true, PermissionReports_Print = true,
                    PermissionLogToFile_View = true, PermissionLogToFile_Modify = true, PermissionLogToFile_Add = true, PermissionLogToFile_Delete = true, PermissionLogToFile_Print = true,
                },
                new UserRole() { Name = "Sub Administrator", Description = "Can Act like an Admin without being able to See the Password", IsAdmin = true,
                    PermissionCompetition_View = true, PermissionCompetition_Modify = true, PermissionCompetition_Add = true, PermissionCompetition_Delete = true, PermissionCompetition_Print = true,
                    PermissionMembers_View = true, PermissionMembers_Modify = true, PermissionMembers_Add = true, PermissionMembers_Delete = true, PermissionMembers_Print = true,
                    PermissionBars_View = true, PermissionBars_Modify = true, PermissionBars_Add = true, PermissionBars_Delete = true, PermissionBars_Print = true,
                    PermissionTargets_View = true, PermissionTargets_Modify = true, PermissionTargets_Add = true, PermissionTargets_Delete = true, PermissionTargets_Print = true,
                    PermissionHardware_View = true, PermissionHardware_Modify = true, PermissionHardware_Add = true, PermissionHardware_Delete = true, PermissionHardware_Print = true,
                    PermissionBetalingen_View = true, PermissionBetalingen_Modify = true, PermissionBetalingen_Add = true, PermissionBetalingen_Delete = true, PermissionBetalingen_Print = true,
                    PermissionEditTable_View = true, PermissionEditTable_Modify = true, PermissionEditTable_Add = true, PermissionEditTable_Delete = true, PermissionEditTable_Print = true,
                    PermissionPolls_View = true, PermissionPolls_Modify = false, PermissionPolls_Add = false, PermissionPolls_Delete = false, PermissionPolls_Print = false,
                    PermissionReports_View = true, PermissionReports_Modify = false, PermissionReports_Add = false, PermissionReports_Delete = false, PermissionReports_Print = false,
                    PermissionLogToFile_View = true, PermissionLogToFile_Modify = true, PermissionLogToFile_Add = true, PermissionLogToFile_Delete = true, PermissionLogToFile_Print = true,
                },
                new UserRole() { Name = "Kantine", Description = "Kantine beheer", IsAdmin = false,
                    PermissionCompetition_View = true, PermissionCompetition_Modify = true, PermissionCompetition_Add = true, PermissionCompetition_Delete = true, PermissionCompetition_Print = true,
                    PermissionMembers_View = true,
                    PermissionBars_View = true, PermissionBars_Modify = true, PermissionBars_Add = true, PermissionBars_Delete = true, PermissionBars_Print = true,
                    PermissionTargets_View = true,
                    PermissionHardware_View = true,
                    PermissionBetalingen_View = true,
                    PermissionEditTable_View = true, PermissionEditTable_Modify = true, PermissionEditTable_Add = true, PermissionEditTable_Delete = true, PermissionEditTable_Print = true,
                    PermissionPolls_View = true,
                    PermissionReports_View = true,
                    PermissionLogToFile_View = true, PermissionLogToFile_Modify = true, PermissionLogToFile_Add = true, PermissionLogToFile_Delete = true, PermissionLogToFile_Print = true,
                },
                 new UserRole() { Name = "Poort", Description = "Gebruiker Poort", IsAdmin = false,
                     PermissionCompetition_View = true,
                     PermissionMembers_View = true,
                     PermissionBars_View = true,
                     PermissionTargets_View = true,
                     PermissionHardware_View = true,
                     PermissionBetalingen_View = true,
                     PermissionEditTable_View = true,
                     PermissionPolls_View = true,
                     PermissionReports_View = true,
                     PermissionLogToFile_View = true,
                     PermissionPoort_View = true, PermissionPoort_Modify = true, PermissionPoort_Add = true, PermissionPoort_Delete = true, PermissionPoort_Print = true,
                 },
                new UserRole() { Name = "Analyst", Description = "Breidt reports uit", IsAdmin = false,
                    PermissionCompetition_View = true,
                    PermissionMembers_View = true,
                    PermissionBars_View = true,
                    PermissionTargets_View = true,
                    PermissionHardware_View = true,
                    PermissionBetalingen_View = true,
                    PermissionEditTable_View = true, PermissionEditTable_Modify = true, PermissionEditTable_Add = true, PermissionEditTable_Delete = true, PermissionEditTable_Print = true,
                    PermissionPolls_View = true,
                    PermissionReports_View = true, PermissionReports_Modify = true, PermissionReports_Add = true, PermissionReports_Delete = true, PermissionReports_Print = true,
                    PermissionLogToFile_View = true, PermissionLogToFile_Modify = true, PermissionLogToFile_Add = true, PermissionLogToFile_Delete = true, PermissionLogToFile_Print = true,
                },
            };

            await _database.InsertAllAsync(userAccountRoles, objType: typeof(UserRole));
        }

        /// <summary>
        /// Stores six member categories, each linked to a membership type through the RowGuid of
        /// the MemberShipType whose Name matches exactly. The lookups are awaited one after another
        /// inside the list initializer, so one missing name throws a NullReferenceException before
        /// any category is inserted. There is no null check on _database. Every row sets
        /// RecalculatePaymentsAsTheAmountIsDifferent, and BarAllowed equals BarDefaultCount in each
        /// row.
        /// </summary>
        private async Task PopulateMemberCategories()
        {
            // Fees in list order are 102, 42, 122, 102, 0 and 0. Bars are 3 for Schutters, 0 for
            // the three middle categories, 4 for Ere Lid and 3 for Sponsor Lid. Walk & Talk and
            // Buitenbaan Lid share the same description but point to different membership types.
            var memberCategories = new List<MemberCategory>()
            {
                new MemberCategory() { Category = "Schutters / Schützen", Description = "Leden welke aan wedstrijd sport verrichten.", BarAllowed = 3, BarDefaultCount = 3, MemberShipTypeId = (await _database.Table<MemberShipType>().FirstOrDefaultAsync(i => i.Name == "Lid (Jaarbasis:Okt-Sep)")).RowGuid.ToString(), MemberFeeAmount = 102, RecalculatePaymentsAsTheAmountIsDifferent = true },
                new MemberCategory() { Category = "Kanidaat Lid", Description = "Deelname aan IKT training", BarAllowed = 0, BarDefaultCount = 0, MemberShipTypeId = (await _database.Table<MemberShipType>().FirstOrDefaultAsync(i => i.Name == "Kandidaat Lid (Max 1 jaar) M²")).RowGuid.ToString(), MemberFeeAmount = 42, RecalculatePaymentsAsTheAmountIsDifferent = true },
                new MemberCategory() { Category = "Walk & Talk", Description = "Enkel Buitenbaanleden, behalve afstand GK (50m)", BarAllowed = 0, BarDefaultCount = 0, MemberShipTypeId = (await _database.Table<MemberShipType>().FirstOrDefaultAsync(i => i.Name == "Walk&Talk")).RowGuid.ToString(), MemberFeeAmount = 122, RecalculatePaymentsAsTheAmountIsDifferent = true },
                new MemberCategory() { Category = "Buitenbaan Lid", Description = "Enkel Buitenbaanleden, behalve afstand GK (50m)", BarAllowed = 0, BarDefaultCount = 0, MemberShipTypeId = (await _database.Table<MemberShipType>().FirstOrDefaultAsync(i => i.Name == "Buitenbaanlid")).RowGuid.ToString(), MemberFeeAmount = 102, RecalculatePaymentsAsTheAmountIsDifferent = true },
                new MemberCategory() { Category = "Ere Lid", Description = "No Payment Fee", BarAllowed = 4, BarDefaultCount = 4, MemberShipTypeId = (await _database.Table<MemberShipType>().FirstOrDefaultAsync(i => i.Name == "Erelid")).RowGuid.ToString(), MemberFeeAmount = 0, RecalculatePaymentsAsTheAmountIsDifferent = true },
                new MemberCategory() { Category = "Sponsor Lid", Description = "No Payment Fee", BarAllowed = 3, BarDefaultCount = 3, MemberShipTypeId = (await _database.Table<MemberShipType>().FirstOrDefaultAsync(i => i.Name == "Sponsorlid")).RowGuid.ToString(), MemberFeeAmount = 0, RecalculatePaymentsAsTheAmountIsDifferent = true }
            };


            await _database.InsertAllAsync(memberCategories, objType: typeof(MemberCategory));
        }
        /// <summary>
        /// Stores eleven attendance status types, each keyed by its AttendanceStatus enum value
        /// cast to int in StatusCode. The AutoPriority values are all distinct, from 10 for Vrij up
        /// to 120 for Buitenbaan, and do not follow list order. For example, BeschikbaarSloopvrij
        /// (100) is listed before BeschikbaarSloop (90), so ordering by AutoPriority differs from
        /// insertion order. There is no null check on _database.
        /// </summary>
        private async Task PopulateAttendanceStatusTypes()
        {
            // IncludeEnforcementExclusion is true only for Vrij and Buitenbaan, and
            // IncludeWreckingCrew only for BeschikbaarSloop and Logeerder. IsPayingCompetition is
            // true only for Vrij, the two Beschikbaar statuses and Logeerder. The Buitenbaan entry
            // uses the enum value BuitenbaanGerechtigd with a shorter DisplayName.
            var attendanceStatusTypes = new List<AttendanceStatusType>()
            {
                new AttendanceStatusType() {StatusCode = (int)AttendanceStatus.Vrij, DisplayName = "Vrij", AutoPriority = 10, ShouldApplySkill = true, IncludeEnforcementExclusion = true, IncludeUserSelection = false,
                    IncludeWreckingCrew = false,  IsPayingHobbyactivity = true,  IsPayingCompetition = true, IsCountedAsOnSkill = true, StartDateTime = "", EndDateTime = "", Comment = "",},

                new AttendanceStatusType() {StatusCode = (int)AttendanceStatus.Nvt, DisplayName = "Niet van Toepassing", AutoPriority = 20, ShouldApplySkill = false, IncludeEnforcementExclusion = false, IncludeUserSelection = false,
                    IncludeWreckingCrew = false,  IsPayingHobbyactivity = false,  IsPayingCompetition = false, IsCountedAsOnSkill = true, StartDateTime = "", EndDateTime = "", Comment = "",},

                new AttendanceStatusType() {StatusCode = (int)AttendanceStatus.BeschikbaarSloopvrij, DisplayName = "BeschikbaarSloopvrij", AutoPriority = 100, ShouldApplySkill = true, IncludeEnforcementExclusion = false, IncludeUserSelection = true,
                    IncludeWreckingCrew = false,  IsPayingHobbyactivity = true,  IsPayingCompetition = true, IsCountedAsOnSkill = true, StartDateTime = "", EndDateTime = "", Comment = "",},

                new AttendanceStatusType() {StatusCode = (int)AttendanceStatus.BeschikbaarSloop, DisplayName = "BeschikbaarSloop", AutoPriority = 90, ShouldApplySkill = true, IncludeEnforcementExclusion = false, IncludeUserSelection = true,
                    IncludeWreckingCrew = true,  IsPayingHobbyactivity = true,  IsPayingCompetition = true, IsCountedAsOnSkill = true, StartDateTime = "", EndDateTime = "", Comment = "",},

                new AttendanceStatusType() {StatusCode = (int)AttendanceStatus.Afwezig, DisplayName = "Afwezig", AutoPriority = 60, ShouldApplySkill = false, IncludeEnforcementExclusion = false, IncludeUserSelection = false,
                    IncludeWreckingCrew = false,  IsPayingHobbyactivity = false,  IsPayingCompetition = false, IsCountedAsOnSkill = false, StartDateTime = "", EndDateTime = "", Comment = "",},

                new AttendanceStatusType() {StatusCode = (int)AttendanceStatus.Ziek, DisplayName = "Ziek", AutoPriority = 50, ShouldApplySkill = false, IncludeEnforcementExclusion = false, IncludeUserSelection = true,
                    IncludeWreckingCrew = false,  IsPayingHobbyactivity = true,  IsPayingCompetition = false, IsCountedAsOnSkill = false, StartDateTime = "", EndDateTime = "", Comment = "",},

                new AttendanceStatusType() {StatusCode = (int)AttendanceStatus.Verlof, DisplayName = "Verlof", AutoPriority = 55, ShouldApplySkill = false, IncludeEnforcementExclusion = false, IncludeUserSelection = true,
                    IncludeWreckingCrew = false,  IsPayingHobbyactivity = true,  IsPayingCompetition = false, IsCountedAsOnSkill = false, StartDateTime = "", EndDateTime = "", Comment = "",},

                new AttendanceStatusType() {StatusCode = (int)AttendanceStatus.Cursus, DisplayName = "Cursus", AutoPriority = 30, ShouldApplySkill = false, IncludeEnforcementExclusion = false, IncludeUserSelection = true,
                    IncludeWreckingCrew = false,  IsPayingHobbyactivity = true,  IsPayingCompetition = false, IsCountedAsOnSkill = true, StartDateTime = "", EndDateTime = "", Comment = "",},

                new AttendanceStatusType() {StatusCode = (int)AttendanceStatus.Vrijwilliger, DisplayName = "Vrijwilliger", AutoPriority = 40, ShouldApplySkill = false, IncludeEnforcementExclusion = false, IncludeUserSelection = true,
                    IncludeWreckingCrew = false,  IsPayingHobbyactivity = true,  IsPayingCompetition = false, IsCountedAsOnSkill = false, StartDateTime = "", EndDateTime = "", Comment = "",},

                new AttendanceStatusType() {StatusCode = (int)AttendanceStatus.Logeerder, DisplayName = "Logeerder", AutoPriority = 80, ShouldApplySkill = true, IncludeEnforcementExclusion = false, IncludeUserSelection = true,
                    IncludeWreckingCrew = true,  IsPayingHobbyactivity = true,  IsPayingCompetition = true, IsCountedAsOnSkill = true, StartDateTime = "", EndDateTime = "", Comment = "",},

                new AttendanceStatusType() {StatusCode = (int)AttendanceStatus.BuitenbaanGerechtigd, DisplayName = "Buitenbaan", AutoPriority = 120, ShouldApplySkill = true, IncludeEnforcementExclusion = true, IncludeUserSelection = false,
                    IncludeWreckingCrew = false,  IsPayingHobbyactivity = false,  IsPayingCompetition = false, IsCountedAsOnSkill = false, StartDateTime = "", EndDateTime = "", Comment = "",},

            };
            // All rows go in one call. StartDateTime, EndDateTime and Comment are stored as empty
            // strings, not null.
            await _database.InsertAllAsync(attendanceStatusTypes, objType: typeof(AttendanceStatusType));

        }
    }
}
