/*
 * Pulls server data into the local database through two paths. SyncData hands the delta endpoints
 * to a two-argument SyncData and reports the engine's pending count afterwards. SyncCatalogData
 * first asks the server which catalog entries changed and keeps those the local database judges
 * newer, stopping if none remain. Otherwise it downloads the whole catalog into
 * CatalogDataResponse, empties every local table, and writes the catalog back once per kept entry,
 * stamping member-linked rows with that entry's Member_ID. Each network step throws
 * CustomException on an empty or null response, and all database work goes through
 * App.Engine.Database.
 */
using System.Text.Json;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Both sync paths reach the base URL, the communication layer and the database through
    /// App.Engine, and the class declares no fields of its own.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        // Lightweight DTO for the catalog response
        private class CatalogDataResponse
        {
            /// <summary>
            /// Every list starts empty, so a key missing from the catalog JSON leaves an empty list
            /// and its save loop writes nothing. A key sent as JSON null replaces the list with
            /// null under Newtonsoft's default settings, and the matching foreach further down then
            /// throws after the tables have been cleared.
            /// </summary>
            public List<Attendance> Attendances { get; set; } = new();
            public List<Caliber> Calibers { get; set; } = new();
            public List<CaliberTypes> CaliberTypes { get; set; } = new();
            public List<AmmunitionCategories> AmmunitionCategories { get; set; } = new();
            public List<Ammunition> Ammunitions { get; set; } = new();
            public List<WalletTransactionHistory> WalletTransactionHistories { get; set; } = new();
            public List<SalesDataHistory> SalesDataHistories { get; set; } = new();
            public List<AttendanceHistory> AttendanceHistories { get; set; } = new();
            public List<AttendanceStatusType> AttendanceStatusTypes { get; set; } = new();
            public List<MemberCategories> MemberCategories { get; set; } = new();
            public List<Target> Targets { get; set; } = new();
            public List<UserRoles> UserRoles { get; set; } = new();
            public List<WeaponCategory> WeaponCategories { get; set; } = new();
            public List<WeaponTypes> WeaponTypes { get; set; } = new();
            public List<UserTagTypes> UserTagTypes { get; set; } = new();
            public List<UserTags> UserTags { get; set; } = new();
            public List<Weapons> Weapons { get; set; } = new();
            /// <summary>
            /// When no exact match exists, Newtonsoft matches property names case-insensitively, so
            /// a JSON key such as canteenItems still fills this list.
            /// </summary>
            public List<CanteenItems> Canteenitems { get; set; } = new();
            public List<WeaponsHandoutHistory> WeaponsHandoutHistories { get; set; } = new();
            public List<IntroduceeRegister> IntroduceeRegisters { get; set; } = new();
            public List<SytarexTypes> SytarexTypes { get; set; } = new();
            public List<SytarexCards> SytarexCards { get; set; } = new();
            public List<SytarexResults> SytarexResults { get; set; } = new();
            public List<Setting> Settings { get; set; } = new();
            public List<UserSettings> UserSettings { get; set; } = new();
        }

        /// <summary>
        /// Runs the two-argument SyncData with the relative paths for fetching changed ids and
        /// uploading the local delta. App.Engine.WaitingToSync is read only after that awaited call
        /// finishes, so the count is taken once the sync work has completed.
        /// </summary>
        public async Task<SyncProcessResults> SyncData()
        {
            await SyncData("DataSync/getChanged", "DataSync/SaveClientData/Delta");
            return new SyncProcessResults { WaitingToSync = App.Engine.WaitingToSync };
        }

        /// <summary>
        /// Performs a sync using the catalog endpoints (used for fresh installs or manual catalog refresh).
        /// </summary>
        public async Task SyncCatalogData()
        {
            // 1. Ask Server for changed ids
            string memberDatachangedUrl = $"{App.ApiBaseURL}/DataSync/GetCatalogChanged";
            // The body comes from GetCatalogChangedRequestBody and is posted with RequestPostRSA,
            // and the reply is expected to be a JSON array of changed-entry records.
            var catalogChangedRequestBody = await GetCatalogChangedRequestBody();
            string ApiResponseString = await App.Engine.Communication.RequestPostRSA(memberDatachangedUrl, catalogChangedRequestBody);

            // IsNullOrWhiteSpace also rejects a reply made only of spaces or newlines, which would
            // otherwise reach the JSON parser.
            if (string.IsNullOrWhiteSpace(ApiResponseString))
                throw new CustomException("GetChangedMemberDatasAsync: Empty Response.");

            // A reply of JSON null deserializes to null and is rejected below. An empty array
            // passes, leaves RecordsToAdd empty and ends the method at the count check without
            // touching local data.
            List<MemberChangedDateResponse>? ApiResponseData = JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(ApiResponseString);

            if (ApiResponseData == null)
                throw new CustomException("GetChangedMemberDatasAsync: ApiResponseData is null.");

            // 2. Collect the changed members
            List<MemberChangedDateResponse> RecordsToAdd = new List<MemberChangedDateResponse>();

            foreach (MemberChangedDateResponse responseData in ApiResponseData)
            {
                // Only records for which IsNewerRecord returns a non-null Changed_Server are kept.
                // If none qualify, the sync returns below without clearing the tables.
                MemberChangedDateResponse recordToAdd = await App.Engine.Database.IsNewerRecord(Tools.CheckDictionary(responseData), true);
                if (recordToAdd.Changed_Server != null)
                {
                    RecordsToAdd.Add(recordToAdd);
                }
            }

            // Returning here also skips the GetAllCatalogData request entirely, so nothing is
            // downloaded.
            if (RecordsToAdd.Count == 0)
                return;

            // Fetch all catalog data in one request
            string url = $"{App.ApiBaseURL}/DataSync/GetAllCatalogData";
            // The catalog request carries only the local user ID and nothing from recordToAdd.
            var request = new Request { Userid = App.Engine.LocalSettings.UserID };
            // A single request serves all kept entries: the catalog is downloaded once, whatever
            // the count of RecordsToAdd.
            string catalogResponseString = await App.Engine.Communication.RequestPostRSA(url, request);

            if (string.IsNullOrWhiteSpace(catalogResponseString))
                throw new CustomException("SyncCatalogData: Empty Response.");

            CatalogDataResponse? catalogResponse = JsonConvert.DeserializeObject<CatalogDataResponse>(catalogResponseString);
            // Catalog failures here happen before ClearAllTables, like the checks on the
            // changed-list response above.
            if (catalogResponse == null)
                throw new CustomException("SyncCatalogData: catalogResponse is null.");

            // Every local table is emptied before any catalog data is saved, so an exception after
            // this point (failed save) leaves the local
            // database partly filled or empty until the next successful catalog sync.
            await App.Engine.Database.ClearAllTables();

            // The whole catalog is saved once per collected record, not once overall.
            // With three changed members each copy of the data is written three times.
            foreach (MemberChangedDateResponse recordToAdd in RecordsToAdd)
            {
                List<Attendance>? attendances = new List<Attendance>();
                List<Caliber>? calibers = new List<Caliber>();
                List<CaliberTypes>? calibertypes = new List<CaliberTypes>();
                List<AmmunitionCategories>? ammunitioncategories = new List<AmmunitionCategories>();
                List<Ammunition>? ammunitions = new List<Ammunition>();
                List<WalletTransactionHistory>? wallettransactionhistories = new List<WalletTransactionHistory>();
                List<SalesDataHistory>? salesdatahistories = new List<SalesDataHistory>();
                List<AttendanceHistory>? attendanceHistories = new List<AttendanceHistory>();
                List<AttendanceStatusType>? attendanceStatusTypes = new List<AttendanceStatusType>();
                List<MemberCategories>? memberCategories = new List<MemberCategories>();
                List<Target>? targets = new List<Target>();
                List<UserRoles>? userRoles = new List<UserRoles>();
                List<WeaponCategory>? weaponCategories = new List<WeaponCategory>();
                List<WeaponTypes>? weaponTypes = new List<WeaponTypes>();
                List<UserTagTypes>? userTagTypes = new List<UserTagTypes>();
                List<UserTags>? userTags = new List<UserTags>();
                List<Weapons>? weapons = new List<Weapons>();
                List<CanteenItems>? canteenitems = new List<CanteenItems>();
                List<WeaponsHandoutHistory>? weaponhandouthistories = new List<WeaponsHandoutHistory>();
                List<IntroduceeRegister>? introduceeRegisters = new List<IntroduceeRegister>();
                List<SytarexTypes>? sytarexTypes = new List<SytarexTypes>();
                List<SytarexCards>? sytarexCards = new List<SytarexCards>();
                List<SytarexResults>? sytarexResults = new List<SytarexResults>();
                List<Setting>? settings = new List<Setting>();
                List<UserSettings>? userSettings = new List<UserSettings>();

                // Map response to existing lists
                attendances = catalogResponse.Attendances;
                calibers = catalogResponse.Calibers;
                calibertypes = catalogResponse.CaliberTypes;
                ammunitioncategories = catalogResponse.AmmunitionCategories;
                ammunitions = catalogResponse.Ammunitions;
                wallettransactionhistories = catalogResponse.WalletTransactionHistories;
                salesdatahistories = catalogResponse.SalesDataHistories;
                attendanceHistories = catalogResponse.AttendanceHistories;
                attendanceStatusTypes = catalogResponse.AttendanceStatusTypes;
                memberCategories = catalogResponse.MemberCategories;
                targets = catalogResponse.Targets;
                userRoles = catalogResponse.UserRoles;
                weaponCategories = catalogResponse.WeaponCategories;
                weaponTypes = catalogResponse.WeaponTypes;
                userTagTypes = catalogResponse.UserTagTypes;
                userTags = catalogResponse.UserTags;
                weapons = catalogResponse.Weapons;
                canteenitems = catalogResponse.Canteenitems;
                weaponhandouthistories = catalogResponse.WeaponsHandoutHistories;
                introduceeRegisters = catalogResponse.IntroduceeRegisters;
                sytarexTypes = catalogResponse.SytarexTypes;
                sytarexCards = catalogResponse.SytarexCards;
                sytarexResults = catalogResponse.SytarexResults;
                settings = catalogResponse.Settings;
                userSettings = catalogResponse.UserSettings;

                // Only direct membership-related tables need recordToAdd.Member_ID
                if (recordToAdd.Member_ID != null)
                {
                    // The local lists are references to the same lists held by catalogResponse, so
                    // these assignments change objects that every pass of the outer loop reuses,
                    // and a stamp outlives its pass. With kept entries A (Member_ID 5) then B
                    // (Member_ID null), B's pass skips this block and saves ammunitions, wallet
                    // history, user tags, handouts, Sytarex cards, Sytarex results and user
                    // settings still carrying 5.
                    foreach (var record in ammunitions) { record.Member_ID = recordToAdd.Member_ID; }
                    foreach (var record in wallettransactionhistories) { record.Member_ID = recordToAdd.Member_ID; }
                    foreach (var record in userTags) { record.Member_ID = recordToAdd.Member_ID; }
                    foreach (var record in weaponhandouthistories) { record.Member_ID = recordToAdd.Member_ID; }
                    foreach (var record in sytarexCards) { record.Member_ID = recordToAdd.Member_ID; }
                    foreach (var record in sytarexResults) { record.Member_ID = recordToAdd.Member_ID; }
                    foreach (var record in userSettings) { record.Member_ID = recordToAdd.Member_ID; }
                }

                // Load to DB
                foreach (var record in attendances) { await App.Engine.Database.SaveAttendance(record, true); }
                foreach (var record in calibers) { await App.Engine.Database.SaveCaliber(record, true); }
                foreach (var record in calibertypes) { await App.Engine.Database.SaveCaliberType(record, true); }
                foreach (var record in ammunitioncategories) { await App.Engine.Database.SaveAmmunitionCategories(record, true); }
                foreach (var record in ammunitions) { await App.Engine.Database.SaveAmmunition(record, true); }
                foreach (var record in wallettransactionhistories) { await App.Engine.Database.SaveWalletTransactionHistory(record, true); }
                foreach (var record in salesdatahistories) { await App.Engine.Database.SaveSalesDataHistory(record, true); }
                foreach (var record in attendanceHistories) { await App.Engine.Database.SaveAttendanceHistory(record, true); }
                foreach (var record in attendanceStatusTypes) { await App.Engine.Database.SaveAttendanceStatusType(record, true); }
                foreach (var record in memberCategories) { await App.Engine.Database.SaveMemberCategories(record, true); }
                foreach (var record in targets) { await App.Engine.Database.SaveTarget(record, true); }
                foreach (var record in userRoles) { await App.Engine.Database.SaveUserRoles(record, true); }
                foreach (var record in weaponCategories) { await App.Engine.Database.SaveWeaponCategory(record, true); }
                foreach (var record in weaponTypes) { await App.Engine.Database.SaveWeaponTypes(record, true); }
                foreach (var record in userTagTypes) { await App.Engine.Database.SaveUserTagTypes(record, true); }
                foreach (var record in userTags) { await App.Engine.Database.SaveUserTags(record, true); }
                // SaveWeapon is the only save here that takes a third argument, and it is passed
                // as null.
                foreach (var record in weapons) { await App.Engine.Database.SaveWeapon(record, true, null); }
                foreach (var record in canteenitems) { await App.Engine.Database.SaveCanteenItems(record, true); }
                foreach (var record in weaponhandouthistories) { await App.Engine.Database.SaveWeaponsHandoutHistory(record, true); }
                foreach (var record in introduceeRegisters) { await App.Engine.Database.SaveIntroduceeRegister(record, true); }
                foreach (var record in sytarexTypes) { await App.Engine.Database.SaveSytarexType(record, true); }
                foreach (var record in sytarexCards) { await App.Engine.Database.SaveSytarexCards(record, true); }
                foreach (var record in sytarexResults) { await App.Engine.Database.SaveSytarexResult(record, true); }
                foreach (var record in settings) { await App.Engine.Database.SaveSetting(record, true); }
                // After the last pass the method returns without a result and, unlike SyncData,
                // does not read WaitingToSync.
                foreach (var record in userSettings) { await App.Engine.Database.SaveUserSettings(record, true); }
            }
        }
    }
}
