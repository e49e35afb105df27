/*
 * Keeps one SQLite connection to a local data.db file and provides setup plus a few read and write
 * helpers over it. A caller constructs the engine and then awaits InitializeAsync. That call
 * creates the eight tables and seeds them in a fixed order: card types first, then cards that
 * point at type ids, then credentials that point at card ids. Settings are not seeded there;
 * GetSettingsAsync creates a default row the first time a recognized key is requested and missing.
 * DeleteSettingsAsync clears settings, cards, credentials and results, so the next InitializeAsync
 * seeds cards and credentials again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SQLite;
using PrinoVex.Database.Models;

namespace PrinoVex.Database
{
    /// <summary>
    /// Owns the connection for its lifetime, and every public method goes through the same _db.
    /// None of the public methods create tables, so on a fresh file InitializeAsync must have
    /// completed before any of them is used.
    /// </summary>
    public class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// Single async connection, opened in the constructor and closed in Dispose; all reads and
        /// writes share it.
        /// </summary>
        private readonly SQLiteAsyncConnection _db;

        /// <summary>
        /// portnumber is not read anywhere, so engines built with different port numbers in one
        /// process open the same file. SharedCache lets their connections share SQLite's page
        /// cache. The Create flag only lets SQLite make an empty file when none exists; tables come
        /// from InitializeAsync alone.
        /// </summary>
        public DatabaseEngine(int portnumber)
        {
            // Cross-platform database path; uniform regardless of assigned port
            string databasePath = Path.Combine(FileSystem.AppDataDirectory, "data.db");

            // Open connection with Shared Read-Write flags
            _db = new SQLiteAsyncConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache);

        }

        /// <summary>
        /// Await this once before the other calls. CreateTableAsync creates each table when it is
        /// absent, and sqlite-net adds columns a model has gained to an existing table, so running
        /// it again on an existing file keeps the stored rows. The three seed steps then run in
        /// this order because each later step reads ids written by the one before.
        /// </summary>
        public async Task InitializeAsync()
        {
            // Implementation for table creation/initialization
            await _db.CreateTableAsync<Setting>();
            await _db.CreateTableAsync<SytarexTypes>();
            await _db.CreateTableAsync<SytarexCards>();
            await _db.CreateTableAsync<SytarexResults>();
            await _db.CreateTableAsync<SytarexCredentials>();
            await _db.CreateTableAsync<Target>();
            await _db.CreateTableAsync<SmartCardDevice>();
            await _db.CreateTableAsync<SmartCardTerminal>();

            // Runs on every start. It inserts missing types and refreshes two fields of existing
            // ones, and the card seed below looks up the ids of these rows.
            await SeedDefaultSytarexDataAsync();

            // Reads the type rows, so it must follow the type seed; run earlier on a fresh file,
            // every card would get the fallback type id 1.
            await SeedDefaultSytarexCardsAsync();

            // Pairs credentials with cards by list position, so the card rows must already be in
            // place.
            await SeedDefaultSytarexCredentialAsync();
        }

        /// <summary>
        /// Upserts three fixed type rows keyed by Name. For each entry it looks up the first row
        /// with that exact name: no match means insert, and a match has Description and RandomCode
        /// replaced.
        /// </summary>
        private async Task SeedDefaultSytarexDataAsync()
        {
            // These three names are the ones GetTypeId in the card seed asks for; renaming one
            // here makes those cards fall back to type id 1.
            var defaultTypes = new List<SytarexTypes>
            {
                new SytarexTypes { Name = "CustomerCard", SYTAREXGroup = 1, Description = "Customer Card", RandomCode = 17472 },//0x4440
                new SytarexTypes { Name = "SecurityCard", SYTAREXGroup = 2, Description = "Security Card", RandomCode = 21824 },//0X5540;
                new SytarexTypes { Name = "DimonaCard", SYTAREXGroup = 3, Description = "Dimona Card", RandomCode = 20928 }//0x51C0
            };

            // Each of the three types costs one lookup and one write on every start, whether or
            // not anything changed.
            foreach (var newType in defaultTypes)
            {
                // If several rows share a name, only the first one returned is refreshed and the
                // others stay as they are.
                var existingType = await _db.Table<SytarexTypes>()
                                            .Where(t => t.Name == newType.Name)
                                            .FirstOrDefaultAsync();

                // A missing row is inserted with all four fields from the list, including
                // SYTAREXGroup; only this path ever sets the group.
                if (existingType == null)
                {
                    // The card seed reloads the table instead of using these objects, so it sees
                    // ids for new and pre-existing types alike.
                    await _db.InsertAsync(newType);
                }
                else
                {
                    // Update existing record so user database picks up the new hex seeds
                    existingType.Description = newType.Description;
                    // Description and RandomCode are overwritten on every start. Any change a user
                    // made to these two fields on a seeded type is replaced by the values above.
                    // SYTAREXGroup is not updated here.
                    existingType.RandomCode = newType.RandomCode;
                    // The update writes the whole row by its primary key, so the other columns are
                    // written back with the values just read.
                    await _db.UpdateAsync(existingType);
                }
            }
        }

        /// <summary>
        /// Inserts six sample cards, but only into an empty card table. A table holding even one
        /// row, seeded or user-made, is left alone. A table emptied by DeleteSettingsAsync is
        /// filled again on the next InitializeAsync.
        /// </summary>
        private async Task SeedDefaultSytarexCardsAsync()
        {
            // Only seed if card table is entirely empty
            var cardCount = await _db.Table<SytarexCards>().CountAsync();
            // A count of zero is the only trigger; the rows below are never compared with what is
            // stored.
            if (cardCount == 0)
            {
                // Fetch type IDs into memory arrays to avoid nested awaited calls inside clauses
                var typesList = await _db.Table<SytarexTypes>().ToListAsync();
                // Resolves a type name to its CardTypeId from the snapshot loaded just above,
                // searching in memory with no further queries. Example: with types stored as
                // CustomerCard=1, SecurityCard=2 and DimonaCard=3, the six cards below get type
                // ids 1, 1, 2, 3, 3, 3.
                int GetTypeId(string name)
                {
                    // Find returns the first match in list order. C# string == is an ordinal
                    // comparison, so a stored name that differs only in case does not match and
                    // the card falls back.
                    var matched = typesList.Find(t => t.Name == name);
                    // If a type name is not found, the card falls back to CardTypeId 1. That id
                    // need not belong to any seeded type. SeedDefaultSytarexDataAsync runs first in
                    // InitializeAsync, so normally all three names are present.
                    if (matched == null) return 1; // Fallback to first group available if table missing items
                    return matched.CardTypeId;
                }

                // List order matters beyond this method. The credential seed pairs credentials
                // with cards by position in the reloaded card table, three credentials per
                // position, starting with the first card here.
                var defaultCards = new List<SytarexCards>
                {
                    new SytarexCards 
                    { 
                        CardTypeId = GetTypeId("CustomerCard"), 
                        IsMollieCustomer = false, 
                        CustomerId = "XXXX-XXXX-XXXX-XXXX", 
                        Name = "Example Firm", 
                        City = "Corfu", 
                        Street = "Kapodistriou Street 11", 
                        PostalCode = "4932", 
                        EmailAddress = "contact1@company.example", 
                        FirmVat = "BE1234567897", 
                        FirmIPI = "S65B1", 
                        FirmNatID = "12345678910722", 
                        Description = "Supervision Board", 
                        Product = "IYS2", 
                        PartNr = "B3", 
                        SupplierCode = "35432AAAA", 
                        Remarks = "Factory code", 
                        IsUP = true, 
                        IsProg = true, 
                        IsEncrypt = true 
                    },
                    new SytarexCards 
                    { 
                        CardTypeId = GetTypeId("CustomerCard"), 
                        IsMollieCustomer = false, 
                        CustomerId = "test1234-test-test-testing", 
                        Name = "Example Firm", 
                        City = "Zagori", 
                        Street = "Florinas Street 20", 
                        PostalCode = "252", 
                        EmailAddress = "contact1@company.example", 
                        FirmVat = "BE1342123452", 
                        FirmIPI = "X5B2", 
                        FirmNatID = "TESTINF0121456", 
                        Description = "German Speeding Special", 
                        Product = "IYS2", 
                        PartNr = "B4", 
                        SupplierCode = "323123", 
                        Remarks = "TEST access codes test", 
                        IsUP = false, 
                        IsProg = true, 
                        IsEncrypt = false 
                    },
                    new SytarexCards 
                    { 
                        CardTypeId = GetTypeId("SecurityCard"), 
                        IsMollieCustomer = true, 
                        CustomerId = "", 
                        Name = "Dalleria", 
                        City = "Jette", 
                        Street = "Dalleria Square 12", 
                        PostalCode = "1200", 
                        EmailAddress = "contact2@company.example", 
                        FirmVat = "BE1234567893", 
                        FirmIPI = "D2C2", 
                        FirmNatID = "2568879510852445", 
                        Description = "Test Security voor", 
                        Product = "IYS2", 
                        PartNr = "AAAA", 
                        SupplierCode = "123123123", 
                        Remarks = "Yarr dis be de remark", 
                        IsUP = true, 
                        IsProg = false, 
                        IsEncrypt = false 
                    },
                    new SytarexCards 
                    { 
                        CardTypeId = GetTypeId("DimonaCard"), 
                        IsMollieCustomer = false, 
                        CustomerId = "", 
                        Name = "Example Person", 
                        City = "Choumali", 
                        Street = "Dutchdun Street 1", 
                        PostalCode = "6972", 
                        EmailAddress = "contact3@company.example", 
                        FirmVat = "BE1234567894", 
                        FirmIPI = "S65B2", 
                        FirmNatID = "12345627891011", 
                        Description = "Kapodistriou Dimona", 
                        Product = "IYS2", 
                        PartNr = "B5", 
                        SupplierCode = "36523", 
                        Remarks = "Yarr Dimona Remark", 
                        IsUP = true, 
                        IsProg = true, 
                        IsEncrypt = false 
                    },
                    new SytarexCards 
                    { 
                        CardTypeId = GetTypeId("DimonaCard"), 
                        IsMollieCustomer = false, 
                        CustomerId = "", 
                        Name = "Horizontal Beverages", 
                        City = "Jette", 
                        Street = "Dalleria Square 11", 
                        PostalCode = "1200", 
                        EmailAddress = "contact2@company.example", 
                        FirmVat = "BE1234567897", 
                        FirmIPI = "X5B2", 
                        FirmNatID = "12345678910722", 
                        Description = "Red Dimona", 
                        Product = "IYS2", 
                        PartNr = "B5", 
                        SupplierCode = "3223", 
                        Remarks = "Red Dimona", 
                        IsUP = true, 
                        IsProg = false, 
                        IsEncrypt = false 
                    },
                    new SytarexCards 
                    { 
                        CardTypeId = GetTypeId("DimonaCard"), 
                        IsMollieCustomer = false, 
                        CustomerId = "", 
                        Name = "Dalleria", 
                        City = "Jette", 
                        Street = "Dalleria Square 12", 
                        PostalCode = "1200", 
                        EmailAddress = "contact2@company.example", 
                        FirmVat = "BE1234567890", 
                        FirmIPI = "D2B1", 
                        FirmNatID = "6781334862512", 
                        Description = "Red Dimona", 
                        Product = "IYS2", 
                        PartNr = "AAAA", 
                        SupplierCode = "", 
                        Remarks = "", 
                        IsUP = true, 
                        IsProg = false, 
                        IsEncrypt = false 
                    }
                };

                // Rows go in one insert at a time, outside any transaction. If an insert throws,
                // the rows already written stay and the exception leaves InitializeAsync. The next
                // start then skips this seed because the count is no longer zero.
                foreach (var default_card in defaultCards)
                {
                    await _db.InsertAsync(default_card);
                }
            }
        }
        /// <summary>
        /// Inserts eighteen sample credentials, three for each of the first six cards, but only
        /// into an empty credential table. The card list is loaded before the count check, so it is
        /// read on every start even when nothing is inserted.
        /// </summary>
        private async Task SeedDefaultSytarexCredentialAsync()
        {
            // Only seed if credential default table is entirely empty
            var defaultCardsList = await _db.Table<SytarexCards>().ToListAsync();
            // Maps a position in defaultCardsList to that card's CardId. The list is loaded
            // without an explicit ORDER BY, so the pairing follows whatever row order SQLite
            // returns. Example: with cards stored as ids 7 to 12, GetCardId(0) is 7 and
            // GetCardId(5) is 12; with only four cards, GetCardId(4) and GetCardId(5) both return
            // 1.
            int GetCardId(int idx)
            {
                if (idx < defaultCardsList.Count)
                    return defaultCardsList[idx].CardId;
                // Id 1 need not exist in the card table, so credentials given this fallback may
                // point at no card or at an unrelated one.
                return 1; // Fallback to card id 1 if index is out of bounds (should never happen)
            }
            
            
            // The count covers all credential rows, seeded or not.
            var cardCredentialCount = await _db.Table<SytarexCredentials>().CountAsync();
            // This check is separate from the card seed's. A database whose cards are all
            // user-made but whose credential table is empty therefore gets these credentials
            // attached to the first six of those cards.
            if (cardCredentialCount == 0)
            {
                // Each group of three uses the same GetCardId index and differs in CardAlgorithm,
                // transaction list and codes. The numbered comments count positions from one, so
                // the group under "CardId 1" uses GetCardId(0). Entries that leave out a property
                // such as TxCode4 or TxCode5 keep whatever default the model gives it.
                var defaultCards = new List<SytarexCredentials>
                {
                    // CardId 1
                    new SytarexCredentials { CardId = GetCardId(0), CardAlgorithm="corfu-kapo-1-up" , CardTxAlgorithm= "S1,S8" , EncryptRandom = "" , AdminCode = "XXXX-XXXX-XXXX-XXXX" ,
                        UserCode = "", ActCode1 = "", ActCode2="", ActCode3="", ActCode4="", TxCode1="XXXX-XXXX-XXXX-XXXX" ,
                        TxCode2="XXXX-XXXX-XXXX-XXXX", TxCode3="XXXX-XXXX-XXXX-XXXX", TxCode4="", TxCode5="", TxCodeMask="0" , RffCredential=false, RffAdmCode="" , RffUserCode="" , RffTxCode="" },
                    new SytarexCredentials { CardId = GetCardId(0), CardAlgorithm = "corfu-kapo-1-prog", CardTxAlgorithm = "S1,S2,S3,S8", EncryptRandom = "", AdminCode = "XXXX-XXXX-XXXX-XXXX",
                        UserCode = "", ActCode1 = "", ActCode2 = "", ActCode3 = "", ActCode4 = "", TxCode1 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode2 = "XXXX-XXXX-XXXX-XXXX", TxCode3 = "XXXX-XXXX-XXXX-XXXX", TxCode4 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode5 = "XXXX-XXXX-XXXX-XXXX", TxCodeMask = "0", RffCredential = false, RffAdmCode = "<RFF_ADMIN_CODE>", RffUserCode = "<RFF_USER_CODE>", RffTxCode = "<RFF_TX_CODE>" },
                    new SytarexCredentials { CardId = GetCardId(0), CardAlgorithm = "corfu-kapo-1-encoff", CardTxAlgorithm="S1,S2,S3,S4,S8" , EncryptRandom="" , AdminCode="XXXX-XXXX-XXXX-XXXX" ,
                            UserCode="", ActCode1="", ActCode2="", ActCode3="", ActCode4="", TxCode1="XXXX-XXXX-XXXX-XXXX",
                            TxCode2="XXXX-XXXX-XXXX-XXXX", TxCode3="XXXX-XXXX-XXXX-XXXX", TxCode4="XXXX-XXXX-XXXX-XXXX" ,
                            TxCode5="XXXX-XXXX-XXXX-XXXX" ,TxCodeMask="0",RffCredential=false,RffAdmCode="",RffUserCode="",RffTxCode="" },
                    // CardId 2
                    new SytarexCredentials { CardId = GetCardId(1), CardAlgorithm = "corfu-kapo-2-up", CardTxAlgorithm = "S1,S4,S8", EncryptRandom = "", AdminCode = "XXXX-XXXX-XXXX-XXXX",
                        UserCode = "", ActCode1 = "", ActCode2 = "", ActCode3 = "", ActCode4 = "", TxCode1 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode2 = "XXXX-XXXX-XXXX-XXXX", TxCode3 = "XXXX-XXXX-XXXX-XXXX", TxCode4 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode5 = "XXXX-XXXX-XXXX-XXXX", RffCredential=false, RffAdmCode="<RFF_ADMIN_CODE>", RffUserCode="<RFF_USER_CODE>", RffTxCode="<RFF_TX_CODE>", TxCodeMask="0" },
                    new SytarexCredentials { CardId = GetCardId(1), CardAlgorithm = "corfu-kapo-2-prog", CardTxAlgorithm = "S1,S4,S6", EncryptRandom = "", AdminCode = "XXXX-XXXX-XXXX-XXXX",
                        UserCode = "", ActCode1 = "", ActCode2 = "", ActCode3 = "", ActCode4 = "", TxCode1 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode2 = "XXXX-XXXX-XXXX-XXXX", TxCode3 = "XXXX-XXXX-XXXX-XXXX", TxCodeMask="0", RffCredential=false, RffAdmCode="", RffUserCode="", RffTxCode="" },
                    new SytarexCredentials { CardId = GetCardId(1), CardAlgorithm = "corfu-kapo-2-encoff", CardTxAlgorithm = "S1,S4,S6", EncryptRandom = "", AdminCode = "XXXX-XXXX-XXXX-XXXX",
                        UserCode = "", ActCode1 = "", ActCode2 = "", ActCode3 = "", ActCode4 = "", TxCode1 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode2 = "XXXX-XXXX-XXXX-XXXX", TxCode3 = "XXXX-XXXX-XXXX-XXXX", TxCodeMask="0", RffCredential=false, RffAdmCode="", RffUserCode="", RffTxCode="" },
                    // CardId 3
                    new SytarexCredentials { CardId = GetCardId(2), CardAlgorithm = "corfu-kapo-3-up", CardTxAlgorithm = "S1,S4,S6", EncryptRandom = "", AdminCode = "XXXX-XXXX-XXXX-XXXX",
                        UserCode = "", ActCode1 = "", ActCode2 = "", ActCode3 = "", ActCode4 = "", TxCode1 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode2 = "XXXX-XXXX-XXXX-XXXX", TxCode3 = "XXXX-XXXX-XXXX-XXXX", TxCodeMask="0", RffCredential=false, RffAdmCode="", RffUserCode="", RffTxCode="" },
                    new SytarexCredentials { CardId = GetCardId(2), CardAlgorithm = "corfu-kapo-3-prog", CardTxAlgorithm = "S1,S2,S3,S4,S5,S6", EncryptRandom = "", AdminCode="XXXX-XXXX-XXXX-XXXX" , UserCode="",
                        ActCode1 = "", ActCode2 = "", ActCode3 = "", ActCode4 = "", TxCode1 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode2 = "XXXX-XXXX-XXXX-XXXX", TxCode3 = "XXXX-XXXX-XXXX-XXXX", TxCode4="XXXX-XXXX-XXXX-XXXX",
                        TxCode5 = "XXXX-XXXX-XXXX-XXXX", RffCredential=false, RffAdmCode="", RffUserCode="", RffTxCode="", TxCodeMask="0" },
                    new SytarexCredentials { CardId = GetCardId(2), CardAlgorithm = "corfu-kapo-3-encoff", CardTxAlgorithm = "S1,S2,S3,S4,S5,S6", EncryptRandom = "", AdminCode="XXXX-XXXX-XXXX-XXXX" , UserCode="",
                        ActCode1 = "", ActCode2 = "", ActCode3 = "", ActCode4 = "", TxCode1 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode2 = "XXXX-XXXX-XXXX-XXXX", TxCode3 = "XXXX-XXXX-XXXX-XXXX", TxCode4 = "XXXX-XXXX-XXXX-XXXX", TxCode5 = "XXXX-XXXX-XXXX-XXXX",
                        RffCredential=false, RffAdmCode="", RffUserCode="", RffTxCode="", TxCodeMask="0"  },
                    // CardId 4
                    new SytarexCredentials { CardId = GetCardId(3), CardAlgorithm = "corfu-dmnpcw-up", CardTxAlgorithm = "S1,S2,S3,S4,S5,S9,S10,S11" ,
                        EncryptRandom = "<ENCRYPT_RANDOM>", AdminCode = "XXXX-XXXX-XXXX-XXXX",
                        UserCode = "xxxx-xxxx-xxxx-xxxx", ActCode1="XXXX-XXXX-XXXX-XXXX" , ActCode2="XXXX-XXXX-XXXX-XXXX",
                        ActCode3="XXXX-XXXX-XXXX-XXXX", ActCode4="XXXX-XXXX-XXXX-XXXX", TxCode1 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode2 = "XXXX-XXXX-XXXX-XXXX", TxCode3 = "XXXX-XXXX-XXXX-XXXX", TxCodeMask="0", RffCredential=false, RffAdmCode="", RffUserCode="", RffTxCode="" },
                    new SytarexCredentials { CardId = GetCardId(3), CardAlgorithm = "corfu-dmnpcw-prog", CardTxAlgorithm = "S1,S2,S3,S4,S5,S9,S10,S11" ,
                        EncryptRandom = "<ENCRYPT_RANDOM>", AdminCode = "XXXX-XXXX-XXXX-XXXX",
                        UserCode = "xxxx-xxxx-xxxx-xxxx", ActCode1 = "XXXX-XXXX-XXXX-XXXX", ActCode2 = "XXXX-XXXX-XXXX-XXXX",
                        ActCode3 = "XXXX-XXXX-XXXX-XXXX", ActCode4 = "XXXX-XXXX-XXXX-XXXX", TxCode1 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode2 = "XXXX-XXXX-XXXX-XXXX", TxCode3 = "XXXX-XXXX-XXXX-XXXX", TxCode4 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode5 = "XXXX-XXXX-XXXX-XXXX", RffCredential=false, RffAdmCode="", RffUserCode="", RffTxCode="", TxCodeMask="0" },
                    new SytarexCredentials { CardId = GetCardId(3), CardAlgorithm = "corfu-dmnpcw-encoff", CardTxAlgorithm = "S1,S2,S3,S4,S5,S9,S10,S11" ,
                        EncryptRandom = "<ENCRYPT_RANDOM>", AdminCode = "XXXX-XXXX-XXXX-XXXX",
                        UserCode = "xxxx-xxxx-xxxx-xxxx", ActCode1 = "XXXX-XXXX-XXXX-XXXX", ActCode2 = "XXXX-XXXX-XXXX-XXXX",
                        ActCode3="XXXX-XXXX-XXXX-XXXX",  ActCode4="XXXX-XXXX-XXXX-XXXX",  TxCode1 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode2 = "XXXX-XXXX-XXXX-XXXX", TxCode3 = "XXXX-XXXX-XXXX-XXXX", TxCode4 = "XXXX-XXXX-XXXX-XXXX", TxCode5 = "XXXX-XXXX-XXXX-XXXX",
                        RffCredential=false, RffAdmCode="", RffUserCode="", RffTxCode="", TxCodeMask="0" },
                    // CardId 5
                    new SytarexCredentials { CardId = GetCardId(4), CardAlgorithm = "corfu-dmnpcw-up", CardTxAlgorithm = "S1,S2,S3,S4,S5,S9,S10,S11",
                        EncryptRandom = "<ENCRYPT_RANDOM>", AdminCode = "XXXX-XXXX-XXXX-XXXX",
                        UserCode = "xxxx-xxxx-xxxx-xxxx", ActCode1 = "XXXX-XXXX-XXXX-XXXX", ActCode2 = "XXXX-XXXX-XXXX-XXXX",
                        ActCode3 = "XXXX-XXXX-XXXX-XXXX", ActCode4 = "XXXX-XXXX-XXXX-XXXX", TxCode1 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode2 = "XXXX-XXXX-XXXX-XXXX", TxCode3 = "XXXX-XXXX-XXXX-XXXX", TxCode4 = "XXXX-XXXX-XXXX-XXXX", TxCode5 = "XXXX-XXXX-XXXX-XXXX",
                        RffCredential=false, RffAdmCode="", RffUserCode="", RffTxCode="", TxCodeMask="0"  },
                    new SytarexCredentials { CardId = GetCardId(4), CardAlgorithm = "corfu-dmnpcw-prog", CardTxAlgorithm = "S1,S2,S3,S4,S5,S9,S10,S11", 
                        EncryptRandom = "<ENCRYPT_RANDOM>", AdminCode="XXXX-XXXX-XXXX-XXXX" , UserCode="xxxx-xxxx-xxxx-xxxx" ,
                        ActCode1 = "XXXX-XXXX-XXXX-XXXX", ActCode2 = "XXXX-XXXX-XXXX-XXXX", ActCode3 = "XXXX-XXXX-XXXX-XXXX",
                        ActCode4 = "XXXX-XXXX-XXXX-XXXX", TxCode1 = "XXXX-XXXX-XXXX-XXXX", TxCode2 = "XXXX-XXXX-XXXX-XXXX", TxCode3 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode4 = "XXXX-XXXX-XXXX-XXXX", TxCode5 = "XXXX-XXXX-XXXX-XXXX",
                        RffCredential=false, RffAdmCode="", RffUserCode="", RffTxCode="", TxCodeMask="0"  },
                    new SytarexCredentials { CardId = GetCardId(4), CardAlgorithm = "corfu-dmnpcw-encoff", CardTxAlgorithm = "S1,S2,S3,S4,S5,S9,S10,S11" , 
                        EncryptRandom="<ENCRYPT_RANDOM>" , AdminCode="XXXX-XXXX-XXXX-XXXX" , UserCode="xxxx-xxxx-xxxx-xxxx" ,
                        ActCode1 = "XXXX-XXXX-XXXX-XXXX", ActCode2 = "XXXX-XXXX-XXXX-XXXX", ActCode3 = "XXXX-XXXX-XXXX-XXXX",
                        ActCode4 = "XXXX-XXXX-XXXX-XXXX", TxCode1 = "XXXX-XXXX-XXXX-XXXX", TxCode2 = "XXXX-XXXX-XXXX-XXXX", TxCode3 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode4 = "XXXX-XXXX-XXXX-XXXX", TxCode5 = "XXXX-XXXX-XXXX-XXXX",
                        RffCredential=false, RffAdmCode="", RffUserCode="", RffTxCode="", TxCodeMask="0"  },
                    // CardId 6
                    new SytarexCredentials { CardId = GetCardId(5), CardAlgorithm = "corfu-diwa-up", CardTxAlgorithm = "S1,S2,S3,S4,S7,S8", EncryptRandom = "", AdminCode = "XXXX-XXXX-XXXX-XXXX" ,
                        UserCode = "", ActCode1 = "", ActCode2 = "", ActCode3 = "", ActCode4 = "", TxCode1 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode2 = "XXXX-XXXX-XXXX-XXXX", TxCode3 = "XXXX-XXXX-XXXX-XXXX", TxCode4 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode5 = "XXXX-XXXX-XXXX-XXXX", RffCredential=false, RffAdmCode="", RffUserCode="", RffTxCode="", TxCodeMask="0"},
                    new SytarexCredentials { CardId = GetCardId(5), CardAlgorithm = "corfu-diwa-prog", CardTxAlgorithm = "S1,S2,S3,S4,S5,S6,S7,S8", 
                        EncryptRandom = "<ENCRYPT_RANDOM>", AdminCode="XXXX-XXXX-XXXX-XXXX" , UserCode="xxxx-xxxx-xxxx-xxxx" ,
                        ActCode1="XXXX-XXXX-XXXX-XXXX" , ActCode2="XXXX-XXXX-XXXX-XXXX", ActCode3="XXXX-XXXX-XXXX-XXXX",
                        ActCode4="XXXX-XXXX-XXXX-XXXX", TxCode1 = "XXXX-XXXX-XXXX-XXXX", TxCode2 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode3 = "XXXX-XXXX-XXXX-XXXX", TxCode4 = "XXXX-XXXX-XXXX-XXXX", TxCode5 = "XXXX-XXXX-XXXX-XXXX",
                        RffCredential=false, RffAdmCode="", RffUserCode="", RffTxCode="", TxCodeMask="0"},
                    new SytarexCredentials { CardId = GetCardId(5), CardAlgorithm = "corfu-diwa-encoff", CardTxAlgorithm = "S1,S2,S3,S4,S5,S6,S7,S8", 
                        EncryptRandom = "<ENCRYPT_RANDOM>", AdminCode ="XXXX-XXXX-XXXX-XXXX" , UserCode="xxxx-xxxx-xxxx-xxxx" ,
                        ActCode1 = "XXXX-XXXX-XXXX-XXXX", ActCode2 = "XXXX-XXXX-XXXX-XXXX", ActCode3 = "XXXX-XXXX-XXXX-XXXX",
                        ActCode4 = "XXXX-XXXX-XXXX-XXXX", TxCode1 = "XXXX-XXXX-XXXX-XXXX", TxCode2 = "XXXX-XXXX-XXXX-XXXX", TxCode3 = "XXXX-XXXX-XXXX-XXXX",
                        TxCode4 = "XXXX-XXXX-XXXX-XXXX", TxCode5 = "XXXX-XXXX-XXXX-XXXX",
                        RffCredential=false, RffAdmCode="", RffUserCode="", RffTxCode="", TxCodeMask="0"},
                };
                // As with the cards, inserts run one per row without a transaction. A failure
                // partway leaves a partial set that later starts will not complete, because the
                // count is then above zero.
                foreach (var default_card_credential in defaultCards)
                {
                    await _db.InsertAsync(default_card_credential);
                }
            }
        }

        // Settings LTM wrappers
        public Task<List<Setting>> GetSettingsAsync() => _db.Table<Setting>().ToListAsync();
        /// <summary>
        /// Looks up a setting by its key after trimming whitespace at both ends. An existing row is
        /// returned untouched. A missing recognized key gets a default row that is built, inserted
        /// and returned, and a missing unrecognized key returns null. A null keyString throws at
        /// Trim. Example: " city " becomes "city"; on an empty table the call inserts the city
        /// default and returns it, and later calls return the stored row, including any value
        /// changed through SaveSettingAsync.
        /// </summary>
        public async Task<Setting> GetSettingsAsync(string keyString)
        {
            // Normalize input argument for lookups and create selections
            string normalizedKey = keyString.Trim();

            // Implementation for retrieving a settings entry
            var setting = await _db.Table<Setting>()
                                   .Where(s => s.KeyString == normalizedKey)
                                   .FirstOrDefaultAsync();

            // Stays null when a row was found or when no default applies; the return statement
            // uses this to choose between the found row and a freshly inserted one.
            Setting newSetting = null;

            // Protect LTM state integrity by skipping insertion independently per key
            if (setting == null)
            {
                // The platform and id defaults are created only on Windows. On another OS these
                // keys match no branch below, so the call returns null and stores nothing.
                if (normalizedKey == "platform" && OperatingSystem.IsWindows())
                {
                    // Inside this branch the OS check has already passed, so the conditional for
                    // Value picks its Windows text.
                    newSetting = new Setting
                    {
                        Type = SettingType.Windows.ToString(),
                        Value = OperatingSystem.IsWindows() ? "Microsoft Xps Document Writer" : "",
                        Description = "LTM Hardware Address Print Target Mapping",
                        KeyString = "platform",
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    // Once inserted, the row is found by the next lookup for this key, which
                    // therefore does not reach this branch again.
                    await _db.InsertAsync(newSetting);
                }
                else if(normalizedKey == "id" && OperatingSystem.IsWindows())
                {
                    // The identifier is taken from DatabaseUtility.GetHardwareUUID only at the
                    // first request for the key. From then on the stored value is returned as it
                    // is.
                    newSetting = new Setting
                    {
                        Type = SettingType.Windows.ToString(),
                        Value = DatabaseUtility.GetHardwareUUID(),
                        Description = "LTM Local Machine Identifier",
                        KeyString = "id",
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    // The discard drops the insert's row count. The call is still awaited, so the
                    // row exists before the method returns.
                    _ = await _db.InsertAsync(newSetting);
                }
                else if (normalizedKey == "static_mollie_version")
                {
                    // The version and URL defaults are fixed strings, stored once on their first
                    // request.
                    newSetting = new Setting
                    {
                        Type = SettingType.Mollie.ToString(),
                        Value = "v2",
                        Description = "LTM Mollie payment platifmr option",
                        KeyString = "static_mollie_version",
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    await _db.InsertAsync(newSetting);
                }
                else if (normalizedKey == "static_mollie_version_url")
                {
                    newSetting = new Setting
                    {
                        Type = SettingType.Mollie.ToString(),
                        Value = "@/api/tv1",
                        Description = "LTM Static Mollie platform v1 url option",
                        KeyString = "static_mollie_version_url",
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    await _db.InsertAsync(newSetting);
                }
                else if (normalizedKey == "static_mollie_api_key") // no ui field
                {

                    // The key value is built once, when the row is first created. Afterwards the
                    // stored string is returned, so it stays the same across restarts while the
                    // row exists.
                    newSetting = new Setting
                    {
                        Type = SettingType.Mollie.ToString(),
                        Value = $"api/t{NETUtility.GetRandomString(100)}",
                        Description = "LTM Static Mollie platform api key",
                        KeyString = "static_mollie_api_key",
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    // Deleting this row, for instance through DeleteSettingsAsync, makes the next
                    // request build and store a new value.
                    await _db.InsertAsync(newSetting);
                }
                else if (normalizedKey == "static_machine_code")
                {

                    // A fixed default stored on first request. Callers that need a different code
                    // change it through SaveSettingAsync.
                    newSetting = new Setting
                    {
                        Type = SettingType.Machine.ToString(),
                        Value = "12345678",
                        Description = "LTM Static Machine Code",
                        KeyString = "static_machine_code",
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    await _db.InsertAsync(newSetting);
                }
                else if (normalizedKey == "name")
                {
                    // The company address defaults (name, street, city, postal code, country)
                    // follow one pattern: a fixed value of General type, inserted only when the
                    // key is first requested and missing.
                    newSetting = new Setting
                    {
                        Type = SettingType.General.ToString(),
                        Value = "Dalleria",
                        Description = "LTM Company Name",
                        KeyString = "name",
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    await _db.InsertAsync(newSetting);
                }
                else if (normalizedKey == "street")
                {
                    newSetting = new Setting
                    {
                        Type = SettingType.General.ToString(),
                        Value = "SDF-Street 234",
                        Description = "LTM Company Street Address",
                        KeyString = "street",
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    await _db.InsertAsync(newSetting);
                }
                else if (normalizedKey == "city")
                {
                    newSetting = new Setting
                    {
                        Type = SettingType.General.ToString(),
                        Value = "Jette",
                        Description = "LTM Company City",
                        KeyString = "city",
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    await _db.InsertAsync(newSetting);
                }
                else if (normalizedKey == "postalcode")
                {
                    newSetting = new Setting
                    {
                        Type = SettingType.General.ToString(),
                        Value = "1200",
                        Description = "LTM Company Postal Code",
                        KeyString = "postalcode",
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    await _db.InsertAsync(newSetting);
                }
                else if (normalizedKey == "country")
                {
                    newSetting = new Setting
                    {
                        Type = SettingType.General.ToString(),
                        Value = "Belgium",
                        Description = "LTM Company Country",
                        KeyString = "country",
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    await _db.InsertAsync(newSetting);
                }
                else if (normalizedKey == "email")
                {
                    // Email is filed under the Communication type rather than General.
                    newSetting = new Setting
                    {
                        Type = SettingType.Communication.ToString(),
                        Value = "contact4@company.example",
                        Description = "LTM Hardware Address Print Target Mapping",
                        KeyString = "email",
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    await _db.InsertAsync(newSetting);

                }
                else if (normalizedKey == "sam_firm_ipi")
                {
                    // The two smart-card defaults share the SmartCard type. Their values are plain
                    // strings and are not linked to any row in the card tables.
                    newSetting = new Setting
                    {
                        Type = SettingType.SmartCard.ToString(),
                        Value = "D2B1",
                        Description = "SAM Firm Smart Card Point Identifier",
                        KeyString = "sam_firm_ipi",
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    await _db.InsertAsync(newSetting);

                }
                else if (normalizedKey == "sam_firm_natid")
                {
                    newSetting = new Setting
                    {
                        Type = SettingType.SmartCard.ToString(),
                        Value = "12345678910722",
                        Description = "SAM Firm National ID",
                        KeyString = "sam_firm_natid",
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    await _db.InsertAsync(newSetting);

                }
            }
            
            // Returns the inserted default when one was created. Otherwise it returns whatever the
            // lookup found, which is null for a missing key with no default.
            return newSetting == null ? setting : newSetting;
        }
        /// <summary>
        /// An Id of 0 marks a new row, which is inserted; any other Id updates the row with that
        /// key. The result is the number of rows affected, so updating an Id that is not stored
        /// returns 0 and writes nothing.
        /// </summary>
        public Task<int> SaveSettingAsync(Setting setting) =>
                setting.Id == 0 ? _db.InsertAsync(setting) : _db.UpdateAsync(setting);
        /// <summary>
        /// Empties four tables one after another without a transaction and returns true whenever no
        /// call throws; if one throws, the tables cleared so far stay empty. Types, targets,
        /// devices and terminals keep their rows. Because cards and credentials are emptied, the
        /// next InitializeAsync seeds both again, while settings return only as each key is
        /// requested.
        /// </summary>
        public async Task<bool> DeleteSettingsAsync()
        {
            // Implementation for removing settings storage tables
            await _db.DeleteAllAsync<Setting>();
            // Cards are cleared while types remain, so reseeded cards find their type ids again.
            await _db.DeleteAllAsync<SytarexCards>();
            await _db.DeleteAllAsync<SytarexCredentials>();
            await _db.DeleteAllAsync<SytarexResults>();

            return true;
        }

        // SytarexTypes LTM wrappers
        public Task<List<SytarexTypes>> GetSytarexTypesAsync() => _db.Table<SytarexTypes>().ToListAsync();
        /// <summary>
        /// Returns the first type whose Name equals name exactly, or null when none does.
        /// </summary>
        public Task<SytarexTypes> GetSytarexTypeAsync(string name) =>
                _db.Table<SytarexTypes>().Where(i => i.Name == name)
                  .FirstOrDefaultAsync();
        /// <summary>
        /// Same insert-or-update rule as SaveSettingAsync, keyed on CardTypeId: 0 inserts and any
        /// other value updates that row.
        /// </summary>
        public Task<int> SaveSytarexTypeAsync(SytarexTypes sytarexType) =>
                sytarexType.CardTypeId == 0 ? _db.InsertAsync(sytarexType) : _db.UpdateAsync(sytarexType);

        /// <summary>
        /// Starts closing the connection and returns at once. The close task is discarded, so
        /// Dispose does not wait for it, and any error the close raises is not observed here.
        /// </summary>
        public void Dispose()
        {
            _ = _db.CloseAsync();
        }
    }
}
