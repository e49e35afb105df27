using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PrinoVex.Communication;
#nullable disable

internal partial class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Asynchronously retrieves and synchronizes member-related data from the server, updating the local database with
    /// any new records or resources.
    /// </summary>
    /// <remarks>This method downloads multiple types of member data from the server and applies updates to
    /// the local database as needed. If a progress callback is provided, it is invoked with status updates for each
    /// synchronization step, including error messages if the operation fails. The method logs progress and errors using
    /// the configured logger and is NewRelic APM-instrumented for performance monitoring. This method is
    /// typically used to keep local member data consistent with the server, such as during application startup or manual
    /// refresh operations.</remarks>
    /// <param name="callback">An optional callback that receives status messages about the synchronization process. If provided, the callback
    /// is invoked with descriptions of each synchronization step, including progress and error information. Pass
    /// <see langword="null"/> to ignore progress notifications.</param>
    /// <returns>A task that represents the asynchronous synchronization operation. The result is <see langword="true"/> if
    /// synchronization completes successfully; otherwise, <see langword="false"/>.</returns>
    public async Task<bool> SyncMembers(Action<string> callback)
    {
        NewRelic.Api.Agent.NewRelic.SetTransactionName("Index", "ImportMembersTask");

        IODebugger.Log("Start -> SyncMembers");

        try
        {
            // Static memberdata will be downloaded first
            callback?.Invoke($"+ {Strings.ImportProfilePhotos} (1 {Strings.out_of} 19)");
            await DownloadResource(DownloadType.ProfilePhotos);

            callback?.Invoke($"+ {Strings.ImportMembers} (2 {Strings.out_of} 19)");
            await DownloadResource(DownloadType.Members);

            callback?.Invoke($"+ {Strings.ImportPermits} (3 {Strings.out_of} 19)");
            await DownloadResource(DownloadType.Passes);

            callback?.Invoke($"+ {Strings.ImportMemberCards} (4 {Strings.out_of} 19)");
            await DownloadResource(DownloadType.MemberCards);
                
            callback?.Invoke($"+ {Strings.ImportRanges} (5 {Strings.out_of} 19)");
            await DownloadResource(DownloadType.Ranges);

            callback?.Invoke($"+ {Strings.ImportCalibers} (6 {Strings.out_of} 19)");
            await DownloadResource(DownloadType.Calibers);

            callback?.Invoke($"+ {Strings.ImportCaliberTypes} (7 {Strings.out_of} 19)");
            await DownloadResource(DownloadType.CaliberTypes);

            callback?.Invoke($"+ {Strings.ImportAmmunitionCategories} (8 {Strings.out_of} 19)");
            await DownloadResource(DownloadType.AmmunitionCategories);

            callback?.Invoke($"+ {Strings.ImportAmmunition} (9 {Strings.out_of} 19)");
            await DownloadResource(DownloadType.Ammunition);

            callback?.Invoke($"+ {Strings.ImportWalletTransactions} (10 {Strings.out_of} 19)");
            await DownloadHistoryAsync(DownloadType.WalletTransactionHistory);

            callback?.Invoke($"+ {Strings.ImportSales} (11 {Strings.out_of} 19)");
            await DownloadHistoryAsync(DownloadType.SalesData);

            callback?.Invoke($"+ {Strings.ImportAttendanceHistory} (12 {Strings.out_of} 19)");
            await DownloadHistoryAsync(DownloadType.AttendanceHistory);

            callback?.Invoke($"+ {Strings.ImportAttendanceStatus} (13 {Strings.out_of} 19)");
            await DownloadResource(DownloadType.AttendanceStatusTypes);

            callback?.Invoke($"+ {Strings.ImportMemberCategories} (14 {Strings.out_of} 19)");
            await DownloadResource(DownloadType.MemberCategories);

            callback?.Invoke($"+ {Strings.ImportTargets} (15 {Strings.out_of} 19)");
            await DownloadResource(DownloadType.Targets);

            callback?.Invoke($"+ {Strings.ImportUserTagRoles} (16 {Strings.out_of} 19)");
            await DownloadResource(DownloadType.UserRoles);

            callback?.Invoke($"+ {Strings.ImportWeaponCategories} (17 {Strings.out_of} 19)");
            await DownloadResource(DownloadType.WeaponCategory);

            callback?.Invoke($"+ {Strings.ImportWeaponSubCategories} (18 {Strings.out_of} 19)");
            await DownloadResource(DownloadType.WeaponTypes);

            callback?.Invoke($"+ {Strings.ImportUserTags} (19 {Strings.out_of} 19)");
            await DownloadResource(DownloadType.UserTags);

            callback?.Invoke($"✓ {Strings.ImportFinished}!");

            IODebugger.Log("SyncMembers -> Updated Member data");
            return true;
        }
        catch (Exception ex)
        {
            IODebugger.LogError(ex);
            NewRelic.Api.Agent.NewRelic.NoticeError(ex);
            callback?.Invoke($"{Strings.ImportFailed}!");

            Util.ShowAlert("ERROR", ex.ToString());
            return false;
        }
    }

    /// <summary>
    /// NewRelic APM-tracked method for updating member data. Uploads member changes and stores
    /// them locally.
    /// </summary>
    public async Task UpdateMembers()
    {
        NewRelic.Api.Agent.NewRelic.SetTransactionName("Private", "SaveMembersTask");

        var httpClient = await GetHttpClient();
        if (httpClient == null)
            return;

        using (var requestContent = new MultipartFormDataContent())
        {
            // "variablename" du kunt ophalen op de back-end
            requestContent.Add(new StringContent(CurrentUser.EmailAddress), "emailadress");
            requestContent.Add(new StringContent(CurrentUser.Role.ToString()), "role");
            requestContent.Add(new StringContent(CurrentUser.CardNumber), "cardNumber");
            requestContent.Add(new StringContent(CurrentUser.AthleteCardNumber), "athleteCardNumber");

            // Nieuwe leden
            await PostNewMembers();
            await DownloadMembersAsync();
            // Ledenwijzigingen
            await PostMemberChanges();
            await DownloadMembersAsync();
            await DownloadCardsAsync();
        }
    }

    /// <summary>
    /// Perform account login and update necessary tokens.
    /// </summary>
    /// <param name="email">The account e-mail address.</param>
    /// <param name="password">The account password.</param>
    /// <param name="keepLoggedIn">Whether the login should be kept.</param>
    /// <param name="tagUID">The UID of the scanned tag, if any.</param>
    /// <param name="isSettings">Whether the login is made from the settings.</param>
    /// <returns>The login response when the tokens were received; otherwise <see langword="null"/>.</returns>
    public async Task<ValidateLogin> PerformLogin(string email = "", string password = "", bool keepLoggedIn = false, string tagUID = "", bool isSettings = false)
    {
        NewRelic.Api.Agent.NewRelic.SetTransactionName("Login", "Login");

        IODebugger.Log("Start -> PerformLogin()");
            
        email = email.ToLower();

        var httpClient = GetBasicHttpClient();
        if(httpClient == null)
            return null;

        using var requestContent = new MultipartFormDataContent();

        // "variablename" du kunt ophalen op de back-end
        requestContent.Add(new StringContent(email), "email");
        requestContent.Add(new StringContent(password), "password");
        requestContent.Add(new StringContent(keepLoggedIn.ToString()), "keepLoggedIn");
        requestContent.Add(new StringContent(tagUID), "tagUID");
        requestContent.Add(new StringContent(isSettings.ToString()), "isSettings");

        var response = await httpClient.PostAsync("v1/Users/Authenticate", requestContent);

        // 200 OK, 204 No Content -> OK
        if (response != null && response.IsSuccessStatusCode)
        {
            var rawResponse = await response.Content.ReadAsStringAsync();
            var jsonResponse = JsonSerializer.Deserialize<ValidateLogin>(rawResponse, JsonReferenceExtensions.Defaults);
            if (jsonResponse == null) return null;

            if (!string.IsNullOrEmpty(jsonResponse.Jwt) && !string.IsNullOrEmpty(jsonResponse.OfflineJwt))
            {
                // Get & set key & vector for Database Encryption
                Constants.SaveAesKeyAndVectorBytes(jsonResponse.Key, jsonResponse.Vector);

                // Save access tokens in local storage
                await Constants.SetAuthToken(jsonResponse.Jwt);
                await Constants.SetOfflineAuthToken(jsonResponse.OfflineJwt);

                // Return the login response as login successful
                return jsonResponse;
            }
        }
        else await Constants.RevokeTokens();

        return null;
    }

    #region Delta-Methods

    private async Task DownloadResource(DownloadType type)
    {
        NewRelic.Api.Agent.NewRelic.SetTransactionName("Import", $"Download{type}");

        IODebugger.Log($"Start -> DownloadResource: {type}");

        switch (type)
        {
            case DownloadType.Settings:
                {
                    var updatedData = await DownloadDataAsync<Setting>("v2/Account/Settings/GetAll", SettingsSQLTable.AddOrUpdate);
                    if (updatedData.Count > 0)
                    {
                        // Update setting values needed by the framework
                        await Constants.SetCurrentWeaponActionReasonsAsyncService();
                        await Constants.UpdateDefaultNumPadAsyncService();
                        await Constants.SetAutoScannerEnabledAsyncService();

                        // Update values needed for the connection with BgSupport
                        Constants.CheckSavedBgSupportEquipment();
#if ANDROID || IOS
                        Constants.StartTimerForElogSync();
#endif
                    }

                    return;
                }
            case DownloadType.UserSettings:
                await DownloadDataAsync<UserSettings>("v2/Account/UserSettings/GetAll", UserSettingsSQLTable.AddOrUpdate);
                return;
            case DownloadType.Members:
                await DownloadMembersAsync();
                return;
            case DownloadType.UserTags:
                await DownloadDataAsync<UserTags>("v2/Account/Users/GetAllUserTags", UserTagSQLTable.AddOrUpdate);
                return;
            case DownloadType.Passes:
                await DownloadDataAsync<Attendance>("v1/Members/GetAllPermits", AttendanceSQLTable.AddOrUpdate);
                return;
            case DownloadType.MemberCards:
                await DownloadCardsAsync();
                return;
            case DownloadType.Ranges:
                await DownloadDataAsync<Database.Models.Target>("v1/Ranges/GetRanges", TargetSQLTable.AddOrUpdate);
                return;
            case DownloadType.Calibers:
                await DownloadDataAsync<Caliber>("v2/Calibers/GetCalibers", CaliberSQLTable.AddOrUpdate);
                return;
            case DownloadType.CaliberTypes:
                await DownloadDataAsync<CaliberTypes>("v2/CaliberTypes/GetCaliberTypes", CaliberTypeSQLTable.AddOrUpdate);
                return;
            case DownloadType.Ammunition:
                await DownloadDataAsync<Ammunition>("v2/Ammunition/GetAmmunition", AmmunitionSQLTable.AddOrUpdate);
                return;
            case DownloadType.AmmunitionCategories:
                await DownloadDataAsync<AmmunitionCategories>("v2/Ammunition/GetAmmunitionCategories", AmmunitionCategorySQLTable.AddOrUpdate);
                return;
            case DownloadType.WalletTransactionHistory:
                await DownloadHistoryAsync(DownloadType.WalletTransactionHistory);
                return;
            case DownloadType.MemberCategories:
                await DownloadDataAsync<MemberCategories>("v2/MemberCategories/GetMembershipTypes", MemberCategorySQLTable.AddOrUpdate);
                return;
            case DownloadType.UserCategories:
                await DownloadDataAsync<BrivevioUserType>("v1/Members/GetUserCategories", UserCategorySQLTable.AddOrUpdate);
                return;
            case DownloadType.UserTypes:
                await DownloadDataAsync<BrivevioUserLevel>("v1/Members/GetUserStatusses", UserTypeSQLTable.AddOrUpdate);
                return;
            case DownloadType.UserRoles:
                await DownloadDataAsync<UserRoles>("v1/Members/GetAllRoles", UserRoleSQLTable.AddOrUpdate);
                return;
            case DownloadType.AttendanceHistory:
                await DownloadHistoryAsync(DownloadType.AttendanceHistory);
                return;
            case DownloadType.AttendanceStatusTypes:
                await DownloadDataAsync<AttendanceStatusType>("v2/Attendance/GetAttendanceStatusTypes", AttendanceStatusTypeSQLTable.AddOrUpdate);
                return;
            // Nieuwe ledenwijzigingen
            case DownloadType.MemberChanges:
                await DownloadMemberChangesAsync();
                return;
            // Nieuwe Schietmomenten
            case DownloadType.WeaponHandoutHistory:
                await DownloadDataAsync<WeaponsHandoutHistory>("v2/WeaponHandout/GetWeaponHandoutHistory", WeaponsHandoutHistorySQLTable.AddOrUpdate);
                return;
            // Nieuwe clubwapens
            case DownloadType.ClubWeapons:
                await DownloadDataAsync<Weapons>("v2/WeaponHandout/GetWeapons", WeaponSQLTable.AddOrUpdate);
                return;
            // Nieuw Wapencatagorieën
            case DownloadType.WeaponCategory:
                await DownloadDataAsync<WeaponCategory>("v2/WeaponCategory/GetWeaponCategories", WeaponCategorySQLTable.AddOrUpdate);
                return;
            // Nieuw Wapensoorten
            case DownloadType.WeaponTypes:
                await DownloadDataAsync<WeaponTypes>("v2/WeaponHandout/GetWeaponTypes", WeaponTypesSQLTable.AddOrUpdate);
                return;
            case DownloadType.CanteenItems:
                await DownloadDataAsync<CanteenItems>("v2/CanteenItems/GetCanteenItems", CanteenItemsSQLTable.AddOrUpdate);
                return;
            // Nieuwe Penningkleuren
            case DownloadType.TagColours:
                await DownloadDataAsync<UserTagTypes>("v2/UserTagTypes/GetUserTagTypes", UserTagTypeSQLTable.AddOrUpdate);
                return;
            // Nieuwe Penningtabs
            case DownloadType.TagTabs:
                await DownloadDataAsync<UserTagTabs>("v2/UserTagTypes/GetUserTagTabs", UserTagTabSQLTable.AddOrUpdate);
                return;
            // Nieuwe Profielfotos
            case DownloadType.ProfilePhotos:
                await DownloadPhotosAsync();
                return;

            case DownloadType.IsActive:
                await DownloadDataAsync<IsNewerRecordResponse>("v2/Sync/IsActive", DataReceivedCallback);
                return;
            case DownloadType.IntroduceeRegister:
                await DownloadDataAsync<IntroduceeRegister>("v2/IntroduceeRegister/GetIntroduceeRegister", IntroduceeRegisterSQLTable.AddOrUpdate);
                return;
            case DownloadType.SytarexTypes:
                await DownloadDataAsync<SytarexTypes>("v2/Sytarex/GetSytarexTypes", SytarexTypesSQLTable.AddOrUpdate);
                return;
            case DownloadType.SytarexCards:
                await DownloadDataAsync<SytarexCards>("v2/Sytarex/GetSytarexCards", SytarexCardsSQLTable.AddOrUpdate);
                return;
            case DownloadType.SytarexResults:
                await DownloadDataAsync<SytarexResults>("v2/Sytarex/GetAllSytarexResults", SytarexResultsSQLTable.AddOrUpdate);
                return;
            default:
                throw new ArgumentException("No valid type given");
        }
    }

    /// <summary>
    /// Downloads all member changes from the server and applies them to the local member database, signalling
    /// when the current user's record is updated.
    /// </summary>
    /// <remarks>This asynchronous operation retrieves changed member records from the remote API and
    /// applies them to the local database. If no records are available for download, or if no local changes are needed,
    /// the method returns promptly. If the record of the current user is updated locally, a current-user update message
    /// is sent. This method is intended for scenarios where member data must be synchronized with the latest changes from
    /// the server. The method should be awaited to ensure all updates are completed before proceeding. Exceptions during
    /// download or processing are logged, and an error alert is shown to the user.</remarks>
    /// <returns>A task that represents the asynchronous download and update operation. The task completes when all member
    /// changes have been processed.</returns>
    private async Task DownloadMemberChangesAsync()
    {
        NewRelic.Api.Agent.NewRelic.SetTransactionName("Import", $"DownloadMemberChanges");

        IODebugger.Log($"Start -> DownloadMemberChangesAsync");

        try
        {
            var httpClient = await GetHttpClient();
            if (httpClient == null) return;

            // Count the locally changed members
            var sqliteConnection = await SQLiteDatabaseConnection.GetConnectionAsync();
            var changedMemberCount = await MemberSQLTable.GetChangedMembersCountWithDateAsync(sqliteConnection);
            if (changedMemberCount <= 0) return;

            // Start downloading all changedMembers
            IODebugger.Log($"(Member Changes) Download memberChanges...");

            var uri = GetPagedUri("v1/Members/GetMemberChangedDates", (sqliteConnection.LastSync ?? new DateTime(1968, 1, 1, 0, 0, 0, DateTimeKind.Utc)).ToString("O"));
            var responseMessage = await httpClient.GetAsync(uri);

            if (responseMessage == null || 
                responseMessage.StatusCode != System.Net.HttpStatusCode.OK || 
                responseMessage.Content == null)
                return;

            List<MemberChangedDateResponse> downloadedMemberChanges = await responseMessage.Content.ReadFromJsonAsync<List<MemberChangedDateResponse>>(new JsonSerializerOptions { ReferenceHandler = ReferenceHandler.IgnoreCycles });
            int downloadCount = downloadedMemberChanges?.Count ?? 0;
            if (downloadCount <= 0) return;

            foreach (MemberChangedDateResponse memberChange in downloadedMemberChanges)
            {
                var updatedRecord = await MemberSQLTable.AddOrUpdate(memberChange, sqliteConnection);
                if (updatedRecord != null && updatedRecord.Id == CurrentUser.Id)
                {
                    // Update autoscanner status
                    Constants.CurrentUserUpdatedMessage();
                }
            }
        } catch (Exception exception) 
        {
            if (exception != null)
                IODebugger.LogError(exception);

            NewRelic.Api.Agent.NewRelic.NoticeError(exception);
            Util.ShowAlert(Strings.ImportFailed, exception?.Message);
        }
    }

    #endregion
}
