/*
 * Fills the SQLite database with built-in defaults from DefaultDataHelper, runs a one-time
 * migration, prepares document templates and imports or rewrites member data. Most seeding steps
 * first count the target table, or look up an existing row by name, key or link, and insert only
 * what is missing, so a repeated startup leaves stored rows alone. InsertDefaultData chains the
 * general seeding steps in a fixed order, and it starts the migration that turns Discipline rows
 * into Competitie rows once per stored setting. Template seeding builds HTML and Word headers that
 * contain placeholder tokens, then swaps in an icon, a version letter and today's date before
 * saving. Progress goes out through ReportStatusChanged and Debug output.
 */
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Interfaces;
using PrinoVex.Models;
using Microsoft.Maui.Storage;
using SQLite;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using static PrinoVex.Helpers.FotoHelper;
using ColumnAttribute = SQLite.ColumnAttribute;
using TableAttribute = SQLite.TableAttribute;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Path = System.IO.Path;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        #region DefaultDataStock

        public async Task<DataOperationResult> SaveDefaultCalibers()
        {
            ReportStatusChanged("Save System Calibers ...");

            // Seeding happens only when the Caliber table is empty, so one existing caliber is
            // enough to skip all defaults, even if other defaults are missing.
            if (await this._database.Table<Caliber>().CountAsync() <= 0)
            {
                foreach (var item in DefaultDataHelper.GetAllCalibers())
                    await SaveCaliber(item, true);
            }

            ReportStatusChanged("Save System Calibers done.");

            return DataOperationResult.Success();
        }

        /// <summary>
        /// With aForceRefresh set, the database is cleared before DatabaseStartupManager seeds it
        /// again. The manager's result is passed back unchanged.
        /// </summary>
        public async Task<DataOperationResult> SaveDefaultData(bool aForceRefresh)
        {
            Debug.WriteLine("SaveDefaultData: Start");

            ReportStatusChanged("SaveDefaultData: Start");

            // Clearing has to come before the save, or the refresh would write defaults next to
            // the old rows.
            if (aForceRefresh) 
                await DatabaseStartupManager.ClearDatabase(this);

            DataOperationResult FResult = await DatabaseStartupManager.SaveDefaultData(this, aForceRefresh);

            Debug.WriteLine("SaveDefaultData: Done");

            return FResult;
        }

        public async Task<DataOperationResult> InsertDefaultCategories()
        {
            Debug.WriteLine("InsertDefaultCategories: Start");

            ReportStatusChanged("InsertDefaultCategories: Start");

            // Categories are seeded only into an empty table, and each default goes through
            // SaveCategory rather than a bulk insert.
            bool FReportDataExists = await this._database.Table<Category>().CountAsync() > 0;

            if (FReportDataExists == false)
            {
                var FCategories = DefaultDataHelper.GetCategories();

                foreach (var item in FCategories)
                    await SaveCategory(item, true, true);
            }

            Debug.WriteLine("InsertDefaultCategories: End");

            ReportStatusChanged("InsertDefaultCategories: End");

            return DataOperationResult.Success();
        }

        public async Task InsertDefaultPropertyList()
        {
            Debug.WriteLine("InsertDefaultPropertyList: Start");

            ReportStatusChanged("InsertDefaultPropertyList: Start");

            // The keys are read once. Both checks below use this snapshot, so keys inserted by the
            // first block are not seen by the second check.
            var FPropertyKeys = await this._database.Table<PropertyKey>().OrderBy(x => x.ID).ToListAsync();

            // Each property type is seeded on its own. MUNITION_CATEGORY keys can be present while
            // MUNITION_STOCK keys are still missing, and the reverse.
            bool FReportDataExists = FPropertyKeys.Where(x => x.PropertyType == PropertyType.MUNITION_CATEGORY).Count() > 0;

            if (FReportDataExists == false)
            {
                var FMunitionCategoryProperties = DefaultDataHelper.GetMunitionCategoryProperties();

                foreach (var item in FMunitionCategoryProperties)
                    await SaveOnlyPropertyKey(item, true, true);
            }

            FReportDataExists = FPropertyKeys.Where(x => x.PropertyType == PropertyType.MUNITION_STOCK).Count() > 0;

            if (FReportDataExists == false)
            {
                var FMunitionStockProperties = DefaultDataHelper.GetMunitionStockProperties();

                foreach (var item in FMunitionStockProperties)
                    await SaveOnlyPropertyKey(item, true, true);
            }

            Debug.WriteLine("InsertDefaultPropertyList: End");

            ReportStatusChanged("InsertDefaultPropertyList: End");
        }

        protected async Task<DataOperationResult> MigrateCompetitiesFromResultDisciplines()
        {
            // If any Competitie row exists, the whole migration is skipped, even when some
            // disciplines have no matching competition.
            if (await this._database.Table<Competitie>().CountAsync() > 0)
                return DataOperationResult.Success();

            var FResultDisciplines = await this._database.Table<Discipline>().ToListAsync();
            foreach (var item in FResultDisciplines)
            {
                // FindDiscipline resolves the stored discipline by name. Its RowGuid becomes the
                // RemarkLink, which keeps one competition per discipline.
                var FRemark = FindDiscipline(item.Name);

                // A competition already linked to this discipline is not created a second time.
                if (await this._database.Table<Competitie>().FirstOrDefaultAsync(x => x.RemarkLink == FRemark.RowGuid) is not null)
                    continue;

                Competitie FCompetition = new();
                FCompetition.Name = FRemark.Name;
                FCompetition.Disciplines.Add(FRemark.ToVisualData());
                FCompetition.RemarkLink = FRemark.RowGuid;

                // The number of ammunition entries picks the option. Zero entries gives
                // Zonder_BRIVEVIO, one gives BRIVEVIO, and two or more give BRIVEVIO_Periodiek.
                var FCount = item.Ammunition.Count;
                switch (FCount)
                {
                    case 0:
                        FCompetition.SelectedCompetitieOption = Competitie.CompetitieOption.Zonder_BRIVEVIO;
                        break;
                    case 1:
                        FCompetition.SelectedCompetitieOption = Competitie.CompetitieOption.BRIVEVIO;
                        break;
                    default:
                        {
                            FCompetition.SelectedCompetitieOption = Competitie.CompetitieOption.BRIVEVIO_Periodiek;
                            // With two or more entries, the last entry gives the period. Its Code
                            // must parse as a date to set the start, and its TotalValue is the
                            // number of days to add. A TotalValue of 30 gives an end date 30 days
                            // after the start. If Code does not parse, both dates keep their
                            // defaults.
                            var FAmmunitionItem = item.Ammunition.LastOrDefault();
                            if (DateOnly.TryParse(FAmmunitionItem.Code, out DateOnly date))
                            {
                                FCompetition.VanafDatum = date;
                                FCompetition.TotEnMet = FCompetition.VanafDatum.AddDays(FAmmunitionItem.TotalValue);
                            }
                        }
                        break;
                }
                await this.SaveCompetitie(FCompetition, true);
            }

            return DataOperationResult.Success();
        }

        protected async Task<DataOperationResult> MigrateResultDisciplinesOneTimeIfNeeded()
        {
            Debug.WriteLine("MigrateResultDisciplinesOneTimeIfNeeded: Start");

            ReportStatusChanged("MigrateResultDisciplinesOneTimeIfNeeded: Start");

            // A stored true value for MigrateResultDisciplines means the migration has already
            // been claimed, and the method goes straight to the Ready report.
            if (!Tools.Settings<bool>("MigrateResultDisciplines"))
            {
                // The setting is written before the tables are created and before the migration
                // runs. Creation and migration run only when AddSetting reports true.
                if (Tools.AddSetting<bool>("MigrateResultDisciplines", true))
                {
                    // CreateNewTables must succeed first, because the migration reads Discipline
                    // rows and writes Competitie rows. A failure here returns before the migration
                    // starts.
                    DataOperationResult FResult = await CreateNewTables();
                    if (FResult.ResultType != DataOperationResultType.Success)
                        return FResult;

                    // The early returns skip the Ready status lines below, so those lines only
                    // appear when no migration ran.
                    return await MigrateCompetitiesFromResultDisciplines();
                }
            }

            Debug.WriteLine("MigrateResultDisciplinesOneTimeIfNeeded: Ready");
            ReportStatusChanged("MigrateResultDisciplinesOneTimeIfNeeded: Ready");

            return DataOperationResult.Success();
        }

        /// <summary>
        /// Always returns a Caliber object. When no default has exactly this name (ordinal,
        /// case-sensitive ==), the result is a new Caliber with default field values.
        /// </summary>
        public Caliber FindCaliber(string aName)
        {
            Caliber? FResult = new();

            // If several defaults share the name, only the first is copied.
            CaliberDefault? FDefault = DefaultDataHelper.GetAllCalibers().Where(x => x.Name == aName).FirstOrDefault();
            if (FDefault is not null)
            {
                FResult.Name = FDefault.Name;
                FResult.DisplayOrder = FDefault.DisplayOrder;
                FResult.Omschrijving = FDefault.Omschrijving;
                FResult.IsDisplayName = FDefault.IsDisplayName;
                FResult.RowGuid = FDefault.RowGuid;
            }

            return FResult;
        }

        /// <summary>
        /// Returns null when no built-in competition has this RowGuid. Otherwise it returns a new
        /// Competitie filled by CopyFrom from the default.
        /// </summary>
        public Competitie? FindCompetitie(Guid aRowGuid)
        {
            Competitie? FResult = null;

            CompetitieDefault? FCompetition = DefaultDataHelper.GetCompetities().FirstOrDefault(x=>x.RowGuid == aRowGuid);
            if (FCompetition is not null)
            {
                FResult = new Competitie();
                FResult.CopyFrom(FCompetition);
            }

            return FResult;
        }

        public async Task InsertDefaultData()
        {
            Debug.WriteLine("InsertDefaultData: Start");

            ReportStatusChanged("InsertDefaultData: Start");

            // Remarks are bulk inserted only into an empty table, after
            // FixCompetitionDisciplinesDefaults has adjusted the defaults.
            var FRemark = await this._database.Table<Remark>().CountAsync();
            if (FRemark <= 0) await this._database.InsertAllAsync(FixCompetitionDisciplinesDefaults(DefaultDataHelper.GetRemarks()));

            // A failed migration is only reported. The remaining seeding still runs.
            var FResult = await this.MigrateResultDisciplinesOneTimeIfNeeded();
            if (FResult.ResultType != DataOperationResultType.Success)
            {
                Debug.WriteLine("InsertDefaultData-MigrateResultDisciplinesOneTimeIfNeeded: " + FResult.Message);
                ReportStatusChanged("InsertDefaultData-MigrateResultDisciplinesOneTimeIfNeeded: " + FResult.Message);
            }

            // Roles are read before the access rows are built. Without any roles, no Access rows
            // are created.
            var FAccessRoles = await this._database.Table<AccessRole>().ToListAsync();

            var FAccessiblePagina = await this._database.Table<AccessiblePagina>().CountAsync();
            if (FAccessiblePagina <= 0)
            {
                var FAccessiblePaginas = DefaultDataHelper.GetAccessiblePaginas();
                // After seeding, the count is set to the number of inserted pages, so the Access
                // check below sees pages that were written in this same call.
                FAccessiblePagina = FAccessiblePaginas.Count();
                await this._database.InsertAllAsync(FAccessiblePaginas);
            }
            // The categories from the embedded JSON resource are inserted at this point in the
            // sequence, between page seeding and access seeding.
            await InsertCategoriesFromJsonResource("PrinoVex.Resources.Raw.defcats.json");

            var FAccessList = await this._database.Table<Access>().CountAsync();
            if (FAccessList <= 0 && FAccessiblePagina > 0 && FAccessRoles.Count > 0)
            {
                // Every seeded Access row points to this one page, the Persoon_wijzigen page.
                var FPagina = await this._database.Table<AccessiblePagina>().FirstOrDefaultAsync(x => x.AccessiblePaginaKey == AccessiblePaginaKeyEnum.Persoon_wijzigen);

                // The count is read again just before inserting, so an Access row written since
                // the first check stops the loop from adding more.
                FAccessList = await this._database.Table<Access>().CountAsync();
                if (FAccessList <= 0 && FAccessiblePagina > 0 && FAccessRoles.Count > 0)
                {
                    // Each role gets one Access row with a new RowGuid, denied for the page. With
                    // three roles, three rows are inserted.
                    foreach (var FRole in FAccessRoles)
                    {
                        Access FAccess = new Access(); FAccess.RowGuid = Guid.NewGuid(); FAccess.AccessRoleRowGuid = FRole.RowGuid.ToString();
                        FAccess.AccessiblePaginaRowGuid = FPagina.RowGuid.ToString(); FAccess.IsAccessible = false;
                        await this._database.InsertAsync(FAccess);
                    }
                }
            }

            var FMarkSize = await this._database.Table<AmmunitionMarkSize>().ToListAsync();
            var FMarkSizes = DefaultDataHelper.GetAmmunitionMarkSizes();
            // Unlike most tables here, mark sizes are merged by Name. Each default whose name is
            // not stored yet is inserted, even when the table already has other rows.
            foreach (var FMarkSizeValue in FMarkSizes)
            {
                if (FMarkSize.FirstOrDefault(x => x.Name == FMarkSizeValue.Name) != null) continue;

                await this._database.InsertAsync(FMarkSizeValue);
            }

            var FTables = await this._database.Table<DbSchema>().ToListAsync();
            // The engine's current DbSchema object is stored only when the table has no row at
            // all.
            if (FTables.Count <= 0)
            {
                await this._database.InsertAsync(this.DbSchema);
            }

            var FPaymentMethod = await this._database.Table<PaymentMethod>().CountAsync();
            if (FPaymentMethod <= 0)
            {
                var FPaymentMethods = DefaultDataHelper.GetPaymentMethods();

                await this._database.InsertAllAsync(FPaymentMethods);
            }

            // This seeds the PropertyKey rows by type. The count checks that follow fill the
            // separate per-table property tables.
            await this.InsertDefaultPropertyList();

            var FReportTypeProperty = await this._database.Table<ReportTypeProperty>().CountAsync();
            if (FReportTypeProperty <= 0)
            {
                var FReportTypeProperties = DefaultDataHelper.GetReportTypeProperties();

                await this._database.InsertAllAsync(FReportTypeProperties);
            }

            // The same default list that feeds PropertyKey rows above is bulk inserted here into
            // the MunitionCategoryProperty table, when that table is empty.
            var FMunitionCategoryProperty = await this._database.Table<MunitionCategoryProperty>().CountAsync();
            if (FMunitionCategoryProperty <= 0)
            {
                var FMunitionCategoryProperties = DefaultDataHelper.GetMunitionCategoryProperties();

                await this._database.InsertAllAsync(FMunitionCategoryProperties);
            }

            var FMunitionStockProperty = await this._database.Table<MunitionStockProperty>().CountAsync();
            if (FMunitionStockProperty <= 0)
            {
                var FMunitionStockProperties = DefaultDataHelper.GetMunitionStockProperties();

                await this._database.InsertAllAsync(FMunitionStockProperties);
            }

            await Register2();

            Debug.WriteLine("InsertDefaultData: Done");

            ReportStatusChanged("InsertDefaultData: Done");
        }

        public async Task InsertDefaultMunitionData()
        {
            ReportStatusChanged("InsertDefaultMunitionData: Start");

            uint FDisplayOrder = 0u;
            FDisplayOrder = FDisplayOrder - 3;

            var FCalibers = await this._database.Table<PrinoVex.Database.Models.Caliber>().ToListAsync();

            // For each caliber, two stock items are ensured: a non-sale stock item and a sale
            // stock item, matched by category and caliber.
            foreach (var FCaliber in FCalibers)
            {
                // The categories are looked up by name on each pass through the loop. If either
                // one is missing, the whole method returns without the Done report.
                var FCategoryVoorraadVerkoop = await this._database.Table<AmmunitionCategories>().FirstOrDefaultAsync(x => x.Name == "Telkamer voorraad");
                if (FCategoryVoorraadVerkoop == null)
                    return;

                var FCategoryVoorraadNietVerkoop = await this._database.Table<AmmunitionCategories>().FirstOrDefaultAsync(x => x.Name == "Munitie voorraad");
                if (FCategoryVoorraadNietVerkoop == null)
                    return;

                // DisplayOrder goes up before each of the two items, whether or not the item gets
                // inserted, so every caliber uses two consecutive order values.
                FDisplayOrder++;

                // A new item is only built when no Ammunition row has this category and caliber.
                // Pattern matching binds the existing row otherwise.
                if (await this._database.Table<Ammunition>().FirstOrDefaultAsync(x => x.AmmunitionCategoryRowGuid == FCategoryVoorraadNietVerkoop.RowGuid &&
                    x.CaliberRowGuid == FCaliber.RowGuid) is not Ammunition FAmmunitionMunitie)
                {
                    // Non-sale stock starts with Amount 99999999, and sale stock starts with 500.
                    // Both use the same Barcode pattern, made from the caliber name.
                    FAmmunitionMunitie = new Ammunition
                    {
                        AmmunitionCategoryRowGuid = FCategoryVoorraadNietVerkoop.RowGuid,
                        CaliberRowGuid = FCaliber.RowGuid,
                        Vendor = string.Empty,
                        Description = "Munitievoorraad niet voor de verkoop",
                        Amount = 99999999u,
                        AmountPerUnit = GetAmountPerUnit(FCaliber.Name),
                        Price = GetPrice(FCaliber.Name),
                        Barcode = $"munitie_{FCaliber.Name}",
                        Grain = "10",
                        RowGuid = Guid.NewGuid(),
                        DisplayOrder = FDisplayOrder
                    };

                    await this.SaveAmmunition(FAmmunitionMunitie, true);
                }
                FDisplayOrder++;

                if (await this._database.Table<Ammunition>().FirstOrDefaultAsync(x => x.AmmunitionCategoryRowGuid == FCategoryVoorraadVerkoop.RowGuid &&
                    x.CaliberRowGuid == FCaliber.RowGuid) is not Ammunition FAmmunitionTelkamer)
                {
                    FAmmunitionTelkamer = new Ammunition
                    {
                        AmmunitionCategoryRowGuid = FCategoryVoorraadVerkoop.RowGuid,
                        CaliberRowGuid = FCaliber.RowGuid,
                        Vendor = string.Empty,
                        Description = "Telkamer voorraad voor de verkoop",
                        Amount = 500u,
                        AmountPerUnit = GetAmountPerUnit(FCaliber.Name),
                        Price = GetPrice(FCaliber.Name),
                        Barcode = $"munitie_{FCaliber.Name}",
                        Grain = "10",
                        RowGuid = Guid.NewGuid(),
                        DisplayOrder = FDisplayOrder
                    };

                    await this.SaveAmmunition(FAmmunitionTelkamer, true);
                }
            }

            ReportStatusChanged("InsertDefaultMunitionData: Done");

        }

        /// <summary>
        /// These placeholder tokens mark where a header image and the version and date footer are
        /// inserted when templates are saved.
        /// </summary>
        private static readonly string _headerToken = "<!--header-->";
        private static readonly string _footerToken = "<!--footer-->";
        /// <summary>
        /// A footer table whose cell holds only the footer token.
        /// </summary>
        private static readonly string _standardTemplate =
$@"<table id ='footer' style='width:100%; border-collapse: collapse;' >
<tr>
<td valign='top' class='content'>
{_footerToken}
</td>
</tr>
</table>";

        /// <summary>
        /// Builds the head and body start with the given title. The string ends inside an open
        /// table cell, right after the header token.
        /// </summary>
        public static string FileTypeHTMLHeader(string? aTitle) =>
$@"<head>
<title>{aTitle}</title>
<link href='styles_print.css' rel='stylesheet' type='text/css' />
</head>
<body>
<table style='width:100%; border-collapse: collapse;'>
<tr>
<td valign='top' class='content' style='padding: 10px;'>{_headerToken}
";

        /// <summary>
        /// The Word form adds the Office Word XML namespace on the html element and wraps the table
        /// in a div. Otherwise it matches the HTML header.
        /// </summary>
        public static string FileTypeWordHeader(string? aTitle) =>
$@"<html xmlns:w=""urn:schemas-microsoft-com:office:word"">
<head>
<title>{aTitle}</title>
<link href='styles_print.css' rel='stylesheet' type='text/css' />
</head>
<body>
<div>
<table style='width:100%; border-collapse: collapse;'>
<tr>
<td valign='top' class='content'>{_headerToken}
";

        /// <summary>
        /// Holds .htm, .html and .doc entries as extension=template pairs separated by commas. Each
        /// template is a header with an empty title, then the footer token, then the standard
        /// footer table.
        /// </summary>
        private static readonly string _fileTypesTemplates = @$"[ "
        + $".htm={FileTypeHTMLHeader(string.Empty)}{_footerToken}{_standardTemplate},.html={FileTypeHTMLHeader(string.Empty)}{_footerToken}{_standardTemplate},.doc={FileTypeWordHeader(string.Empty)}{_footerToken}{_standardTemplate}";

        public async Task<DataOperationResult> InsertDefaultFileTypesTemplates()
        {
            // Nothing is seeded unless a table named document_templates is found in the main
            // schema.
            if (this._database.Database.FindTable("document_templates", "main") is not null)
            {
                var FFileTypeTemplateDefault = DefaultDataHelper.GetFileTypeTemplates();

                var FFileTypesTemplates = await this._database.Table<DocumentTemplate>().ToListAsync();

                foreach (var FFileTypeTemplate in FFileTypeTemplateDefault)
                {
                    // The header token is replaced by a 100×100 image whose source is
                    // FileIconDefault(). The text on both sides of the token is kept.
                    var FHeaderPage = FFileTypeTemplate.HeaderPage;
                    if (string.IsNullOrWhiteSpace(FHeaderPage) == false)
                    {
                        int FIndex = FHeaderPage.IndexOf(_headerToken);
                        FHeaderPage = FHeaderPage.Substring(0, FIndex) + $"<img width=\'100\' height=\'100\' src=\"{FileIconDefault()}\"/>" + FHeaderPage.Substring(FIndex + _headerToken.Length);
                    }

                    var FFooterPage = FFileTypeTemplate.FooterPage;
                    // FFooterBase holds the footer text before the token plus the version letter
                    // and a space. It stays null when the default has no footer, and the match
                    // below then needs an exact footer.
                    string? FFooterBase = null;
                    if (string.IsNullOrWhiteSpace(FFooterPage) == false)
                    {
                        int FIndex = FFooterPage.IndexOf(_footerToken);
                        // Dates use the dd-MM-yyyy pattern, so a footer ends with the version
                        // letter, a space and a date such as 05-03-2024.
                        string FFooter = $"{VersieLetter} {VerklaringenHelper.Vandaag:dd-MM-yyyy}";
                        FFooterBase = FFooterPage.Substring(0, FIndex) + $"{VersieLetter} ";
                        // Everything from the footer token onward is dropped and replaced by the
                        // version letter and today's date. The duplicate check below ignores the
                        // date, so a template saved on another day still matches.
                        FFooterPage = FFooterPage.Substring(0, FIndex) + FFooter;
                    }

                    // A template is added only when no stored row has the same header and the
                    // same footer text apart from the date.
                    if (FFileTypesTemplates.FirstOrDefault(x => x.HeaderPage == FHeaderPage && (x.FooterPage == FFooterPage || (FFooterBase is not null && x.FooterPage is not null && x.FooterPage.StartsWith(FFooterBase)))) == null)
                    {
                        var FFileTypeTemplateRecord = new DocumentTemplate
                        {
                            HeaderPage = FHeaderPage,
                            FooterPage = FFooterPage,
                            FileExtensions = FFileTypeTemplate.FileExtensions,
                            DisplayOrder = FFileTypeTemplate.DisplayOrder
                        };

                        // New templates go through SaveDocumentTemplate one at a time. Existing
                        // rows are never changed or deleted here.
                        await this.SaveDocumentTemplate(FFileTypeTemplateRecord);
                    }
                }
            }

            return DataOperationResult.Success();
        }

        /// <summary>
        /// Removes the first match of aFind and inserts aReplace in its place. For example,
        /// ("a=b=c", "=", "") gives "ab=c". Null or empty input, or no match, returns aSource
        /// unchanged, so callers that pass an empty replacement can detect a match by comparing the
        /// result with the input.
        /// </summary>
        private string? ReplaceFirstOccurrence(string? aSource, string aFind, string aReplace)
        {
            if (aSource is null || aSource.Length <= 0) return aSource;

            int FIndex = aSource.IndexOf(aFind);
            if (FIndex == -1) return aSource;

            return aSource.Remove(FIndex, aFind.Length).Insert(FIndex, aReplace);
        }

        public async Task InsertDefaultFileTypesTemplates_sample()
        {
            // Runs only while no setting exists under the product key. The setting stored at the
            // end makes later calls return here.
            if (Tools.Settings<string>(this._productKey) != null) return;

            if (this._database.Database.FindTable("DocumentTemplate", "main") is not null)
            {
                // Template definitions are read from a fixed local text file.
                var FFileTypes = File.ReadAllText("c:\\temp\\source.txt");

                List<DocumentTemplate> FFileTypesTemplates = [];

                // The text is split at each "<ftd" marker. Each chunk becomes its trimmed,
                // non-empty lines, split on CR, LF and tab.
                var FXElements = FFileTypes.Split("<ftd")
                                           .Select(s => s.Split(new string[] { "\r", "\n", "\t" }, StringSplitOptions.RemoveEmptyEntries)
                                           .Select(q => q.Trim()).Where(x => string.IsNullOrWhiteSpace(x) == false));

                foreach (var FXElement in FXElements)
                {
                    // A chunk needs at least five lines, which also drops any short text before
                    // the first marker.
                    if (FXElement.Count() < 6 - 1) continue;

                    DocumentTemplate FTemplate = new();

                    // Each line is tested against the four attribute prefixes in order. The first
                    // prefix found sets its field, and the line is then done.
                    foreach (var FXElementLine in FXElement)
                    {
                        const string FDisplayOrder = @"displayorder=""";
                        const string FExtension = @"file-extension=""";
                        const string FHeader = @"headerpage=""";
                        const string FFooter = @"footerpage=""";

                        string? FResult = ReplaceFirstOccurrence(FXElementLine, FDisplayOrder, "");
                        if (FXElementLine != FResult)
                        {
                            // With the prefix removed, the last character is taken to be the
                            // closing quote. For example, displayorder="3" leaves 3", which
                            // becomes 3 before parsing.
                            FTemplate.DisplayOrder = int.Parse(FResult.Remove(FResult.Length - 1));
                            continue;
                        }

                        FResult = ReplaceFirstOccurrence(FXElementLine, FExtension, "");
                        if (FXElementLine != FResult)
                        {
                            FResult = FResult.Remove(FResult.Length - 1);
                            // The extension gets a leading dot when it has none and is stored with
                            // a leading space. For example, file-extension="doc" becomes " .doc".
                            if (FResult.StartsWith(".") == false) FResult = $".{FResult}";
                            FResult = FResult.Trim();
                            FTemplate.FileExtensions = $" {FResult}";
                            continue;
                        }

                        FResult = ReplaceFirstOccurrence(FXElementLine, FHeader, "");
                        if (FXElementLine != FResult)
                        {
                            // Header and footer text is stored on one line in the file, with the
                            // <_rrr_> marker standing for each carriage return.
                            FTemplate.HeaderPage = FResult.Remove(FResult.Length - 1).Replace("<_rrr_>", "\r");
                            continue;
                        }

                        FResult = ReplaceFirstOccurrence(FXElementLine, FFooter, "");
                        if (FXElementLine != FResult)
                        {
                            FTemplate.FooterPage = FResult.Remove(FResult.Length - 1).Replace("<_rrr_>", "\r");
                            continue;
                        }
                    }

                    FFileTypesTemplates.Add(FTemplate);
                }

                // Stored templates are replaced as a whole, but only when at least one template
                // was parsed. Otherwise the table is left untouched.
                if (FFileTypesTemplates.Count() > 0)
                {
                    var FFileTypesTemplatesDelete = await this._database.Table<DocumentTemplate>().ToListAsync();
                    if (FFileTypesTemplatesDelete.Count() > 0)
                        await this._database.DeleteAllAsync(FFileTypesTemplatesDelete);

                    await this._database.InsertAllAsync(FFileTypesTemplates);
                }

                // The product key is stored as both the name and the value of the setting. This
                // happens even when nothing was parsed, as long as the table exists.
                Tools.AddSetting(this._productKey, this._productKey);
            }

            return;
        }


        public async Task<DataOperationResult> ResetShooters()
        {
            ReportStatusChanged("ResetShooters: Start");

            // Member tables are dropped by Cleanup. The method reports Success whatever
            // DropMemberTables returns.
            var FResult = await Cleanup.DropMemberTables(_database);

            ReportStatusChanged("ResetShooters: End");

            return DataOperationResult.Success();
        }

        public async Task<DataOperationResult> ImportShooters()
        {
            if (_database is null)
                return DataOperationResult.Failure(new Exception("No database found."));

            // Event statuses are seeded first, and only when their table is empty, so member data
            // imported later can refer to them.
            if (await this._database.Table<MemberEvenementStatus>().CountAsync() == 0)
            {
                var FResultMemberEvenementStatus = DefaultDataHelper.GetMemberEvenementStatuses();
                await this._database.InsertAllAsync(FResultMemberEvenementStatus);
            }

            await DatabaseStartupManager.ApplyReferentialIntegrityAsync(this);

            if (File.Exists(DatabaseFullName))
            {
                long FSizeInBytes = new FileInfo(DatabaseFullName).Length;
                // File size in kilobytes is bytes divided by 1024.0. For example, 2048 bytes shows
                // as 2 KB.
                double FSizeInKB = FSizeInBytes / 1024.0;

                ReportStatusChanged($"{NETranslation.DatabaseLocation}: {DatabaseFullName} - {DatabaseManager.FormatNumber((decimal)FSizeInKB)} KB");
            }

            // Members are loaded newest-modified first, so the person list is built in that order.
            var FShooters = await this._database.Table<ShooterDataModel>().OrderByDescending(x => x.Modified).ToListAsync();
            var FPersonenList = FShooters.ToPersonenList();

            FPersonenList.ImportWedstrijdAdministratie(_options);

            FPersonenList = FShooters.ToPersonenList();

            // Members are filtered for the WedstrijdAdministratie search and merged back into the
            // list. A second merge then follows, driven by the options and the
            // BRIVEVIOWedstrijdAdministratie search.
            var FPersonenListZoWedstrijd = FPersonenList.FilterByZoMember(_options, new SearchSettings(SearchType.WedstrijdAdministratie), false);

            FPersonenList.MergePersons(FPersonenListZoWedstrijd);
            FPersonenList.MergePersons(_options, true, SearchType.BRIVEVIOWedstrijdAdministratie);

            // Referential data is created only when the option is set and the list already has its
            // reference values filled.
            if (_options.MigratePersonHorendeBijGroepGebruiker && FPersonenList.ReferentieFilled(_options))
                FPersonenList.CreateReferential(_options);

            if (_options.MigratePersonLand)
                FPersonenList.MigratePersonLand(_options);

            // All members are removed after the merge and the merged list is saved in their place.
            // The count reported next is the size of the in-memory list.
            await this.RemoveAllMembers();
            await this.SaveMembers(FPersonenList);

            ReportStatusChanged($"{FPersonenList.Count} {NETranslation.VerkoopNaamLid}");

            return DataOperationResult.Success();
        }

        public async Task<DataOperationResult> ImportShootersSport()
        {
            DataOperationResult FResult = DataOperationResult.Success();

            // The people come from the sport administration import. An empty import returns
            // Success without changing the database.
            var FPersonenList = ImportSportAdministratie();

            if (FPersonenList.Count == 0)
                return FResult;

            var FLandList = ImportSportAdministratieLand(FPersonenList);
            if (FLandList.Count != 0)
            {
                var FQueryLand = _database.Table<Land>();
                // The alphabetically first Land is used as the default country for any imported
                // country code.
                FQueryLand = FQueryLand.OrderBy(x => x.Name).Take(1);
                var FQueryResultLand = await FQueryLand.ToListAsync();
                var FLandDefault = FQueryResultLand.FirstOrDefault();

                foreach (var FLand in FLandList)
                {
                    // Each imported country is looked up by its sport administration code, and a
                    // save happens only when no Land row has that code.
                    var FResultLands = await this._database.QueryAsync<Land>(@$"SELECT * FROM {nameof(Land)} 
                    WHERE {nameof(Land.Sport_Administratie_Code)} = ?;", FLand.Key);

                    if (FResultLands.FirstOrDefault() is not Land FSaveLand)
                        FResult = FResult.SetSuccessMessage(await this.SaveLand(FLandDefault, true));
                }
            }

            // Each step's outcome is passed through SetSuccessMessage on the running result, which
            // the method finally returns.
            FResult = FResult.SetSuccessMessage(await this.SaveMembers(FPersonenList));
            FResult = FResult.SetSuccessMessage($"{FPersonenList.Count} {NETranslation.VerkoopNaamLid}");

            // The stored import counter is removed once the members are saved.
            Tools.DeleteSetting("App.ImportSportAdministratieCount");

            var FPersonenVariableList = ImportSerienummers(FPersonenList);
            if (FPersonenVariableList.Count > 0)
            {
                var FQueryEvenementStatus = _database.Table<MemberEvenementStatus>();
                // The event status with the lowest ID supplies the event code for new variable
                // records. Without any status, no person variables are written.
                FQueryEvenementStatus = FQueryEvenementStatus.OrderBy(x => x.ID).Take(1);
                var FQueryResultEvenementStatus = await FQueryEvenementStatus.ToListAsync();
                var FEvenementStatus = FQueryResultEvenementStatus.FirstOrDefault();

                if (FEvenementStatus is not null)
                {
                    foreach (var FPersoon in FPersonenList)
                    {
                        var FResultPersoonVariables = await this._database.QueryAsync<PersoonVariables>(@$"SELECT * FROM {nameof(PersoonVariables)} 
                        WHERE {nameof(PersoonVariables.Sport_Administratie_Code)} = ?;", FPersoon.Sport_Administratie_Code);

                        // An existing variables row for the person's code is updated, and
                        // otherwise a new row is saved. When the import has no variables for a
                        // person, a new record is built from the status Code, with the person's
                        // code as its serial number.
                        if (FResultPersoonVariables.FirstOrDefault() is not PersoonVariables FSavePersoonVariables)
                        {
                            if (FPersonenVariableList.TryGetValue(FPersoon.Sport_Administratie_Code, out PersoonVariables? FVariables))
                                FResult = FResult.SetSuccessMessage(await this.SavePersoonVariables(FEvenementStatus, FVariables, FPersoon.Sport_Administratie_Code));
                            else
                                FResult = FResult.SetSuccessMessage(await this.SavePersoonVariables(FEvenementStatus, new() { EvenementenCode = FEvenementStatus.Code, LidmaatschapSerieNummer = FPersoon.Sport_Administratie_Code }, FPersoon.Sport_Administratie_Code));
                        }
                        else
                        {
                            if (FPersonenVariableList.TryGetValue(FPersoon.Sport_Administratie_Code, out PersoonVariables? FVariables))
                                FResult = FResult.SetSuccessMessage(await this.UpdatePersoonVariables(FEvenementStatus, FSavePersoonVariables, FVariables));
                            else
                                FResult = FResult.SetSuccessMessage(await this.UpdatePersoonVariables(FEvenementStatus, FSavePersoonVariables, new() { EvenementenCode = FEvenementStatus.Code, LidmaatschapSerieNummer = FPersoon.Sport_Administratie_Code }));
                        }
                    }
                }
            }

            // The counter setting is removed even when no person variables were processed.
            Tools.DeleteSetting("App.PersoonVariablesSportAdministratieCount");

            return FResult;
        }

        public async Task OptimizeMemberImages()
        {
            // The count is read once, and each row is then fetched by position with
            // ElementAtAsync. This is a separate query for every index.
            int FCount = await this._database.Table<ShooterDataModel>().CountAsync();

            for (int FIndex = 0; FIndex < FCount; FIndex++)
            {
                ShooterDataModel FMember = await this._database.Table<ShooterDataModel>().ElementAtAsync(FIndex);

                // The stored Base64 image is replaced by a copy optimized for portrait orientation
                // before the member is saved again.
                FMember.Afbeelding = await ImageProcessing.OptimizeBasae64Image(FMember.Afbeelding, eOrientation.portrait);

                // Progress counts from zero, so the first of 40 records reports 0/40. The event is
                // raised directly rather than through ReportStatusChanged.
                StatusMessageChanged?.Invoke(this, $"Optimizing record {FIndex}/{FCount}");

                await this.SaveMember(FMember, false);
            }
        }

        #endregion
    }
}
