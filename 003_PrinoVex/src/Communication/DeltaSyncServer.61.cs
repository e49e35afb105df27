/*
 * Answers a sync client's request by turning an endpoint name into one database read and returning
 * the rows as a JSON string. HandleGetRequest picks the DbInterface query for the name and blocks
 * the calling thread until that query's task finishes. It then hands the resulting list to
 * JsonUtilities.SerializeObject. No branch passes anything from the request into its query, so a
 * given name always runs the same query; only the user settings branch passes a fixed argument.
 * Failures, including an unknown name, are logged and reported to the caller as null.
 */
using System.Diagnostics;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Controls;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Communication.Models;
using PrinoVex.Utilities;
using PrinoVex.Macro_Scripting;

namespace PrinoVex.Communication;

/// <summary>
/// Delta Sync Server backend for BRIVEVIO-EnChecker
/// Serves data requests from delta sync clients.
/// </summary>
internal class DeltaSyncServer
{
    /// <summary>
    /// Handles incoming get requests and routes them to the appropriate handler based on the endpoint.
    /// Returns a JSON response with the requested data.
    /// </summary>
    public string? HandleGetRequest(string endpoint)
    {
        // Every branch, including the unknown-endpoint throw, runs inside this block. Exceptions
        // from a query, from serialization or from the default branch therefore come back to the
        // caller as null instead of propagating.
        try
        {
            // Matching is an exact, case-sensitive string comparison, so "getmemberdata" falls to
            // the default branch. A null endpoint also matches no case and ends up there.
            switch (endpoint)
            {
                // Each case follows the same three steps: start the DbInterface query, wait for
                // its task, then serialize its Result. A new endpoint needs its own case here,
                // with the name the client sends verbatim.
                case "GetMemberData":
                    Task<List<ShooterDataModel>> getMemberDataAsync = DbInterface.GetMemberData();
                    // Wait blocks until the query completes. If the task faults, Wait throws an
                    // AggregateException wrapping the original error, which the catch below logs
                    // and turns into null.
                    getMemberDataAsync.Wait();
                    // After a successful Wait, Result returns the list at once without blocking
                    // again.
                    List<ShooterDataModel> getMemberDataResponse = getMemberDataAsync.Result;
                    // The list is serialized without filtering or mapping, so the JSON shape is
                    // that of the model class returned by the query.
                    return JsonUtilities.SerializeObject(getMemberDataResponse);

                case "GetMemberCategories":
                    Task<List<MemberCategories>> getMemberCategoriesAsync = DbInterface.GetMemberCategories();
                    getMemberCategoriesAsync.Wait();
                    List<MemberCategories> getMemberCategories = getMemberCategoriesAsync.Result;
                    return JsonUtilities.SerializeObject(getMemberCategories);

                case "GetWeaponCategory":
                    Task<List<WeaponCategory>> getWeaponCategoryAsync = DbInterface.GetWeaponCategories();
                    getWeaponCategoryAsync.Wait();
                    List<WeaponCategory> getWeaponCategory = getWeaponCategoryAsync.Result;
                    return JsonUtilities.SerializeObject(getWeaponCategory);

                case "GetWeaponTypes":
                    Task<List<WeaponTypes>> getWeaponTypesAsync = DbInterface.GetWeaponTypes();
                    getWeaponTypesAsync.Wait();
                    List<WeaponTypes> getWeaponTypes = getWeaponTypesAsync.Result;
                    return JsonUtilities.SerializeObject(getWeaponTypes);

                case "GetTargets":
                    Task<List<Target>> getTargetsAsync = DbInterface.GetTargets();
                    getTargetsAsync.Wait();
                    List<Target> getTargets = getTargetsAsync.Result;
                    return JsonUtilities.SerializeObject(getTargets);

                case "GetAmmunitionCategories":
                    Task<List<AmmunitionCategories>> getAmmunitionCategoriesAsync = DbInterface.GetAmmunitionCategories();
                    getAmmunitionCategoriesAsync.Wait();
                    List<AmmunitionCategories> getAmmunitionCategories = getAmmunitionCategoriesAsync.Result;
                    return JsonUtilities.SerializeObject(getAmmunitionCategories);

                case "GetCaliberTypes":
                    Task<List<CaliberTypes>> getCaliberTypesAsync = DbInterface.GetCaliberTypes();
                    getCaliberTypesAsync.Wait();
                    List<CaliberTypes> getCaliberTypes = getCaliberTypesAsync.Result;
                    return JsonUtilities.SerializeObject(getCaliberTypes);

                case "GetCaliber":
                    Task<List<Caliber>> getCaliberAsync = DbInterface.GetCaliber();
                    getCaliberAsync.Wait();
                    List<Caliber> getData = getCaliberAsync.Result;
                    return JsonUtilities.SerializeObject(getData);

                case "GetWeapons":
                    Task<List<Weapons>> getWeaponsAsync = DbInterface.GetWeapons();
                    getWeaponsAsync.Wait();
                    List<Weapons> getWeapons = getWeaponsAsync.Result;
                    return JsonUtilities.SerializeObject(getWeapons);

                case "GetAmmunition":
                    Task<List<Ammunition>> getAmmunitionAsync = DbInterface.GetAmmunition();
                    getAmmunitionAsync.Wait();
                    List<Ammunition> getAmmunition = getAmmunitionAsync.Result;
                    return JsonUtilities.SerializeObject(getAmmunition);

                case "GetUserSettings":
                    // Unlike the other branches, this query takes an argument. Only settings in
                    // the "Financial" category are served, so settings of other categories are not
                    // synced through this endpoint.
                    Task<List<UserSettings>> getUserSettingsAsync = DbInterface.GetUserSettingsByCategory("Financial");
                    getUserSettingsAsync.Wait();
                    List<UserSettings> getUserSettings = getUserSettingsAsync.Result;
                    return JsonUtilities.SerializeObject(getUserSettings);

                case "GetCanteenItems":
                    Task<List<CanteenItems>> getCanteenItemsAsync = DbInterface.GetCanteenItems();
                    getCanteenItemsAsync.Wait();
                    List<CanteenItems> getCanteenItems = getCanteenItemsAsync.Result;
                    return JsonUtilities.SerializeObject(getCanteenItems);

                case "GetSytarexCards":
                    Task<List<SytarexCards>> getSytarexCardsAsync = DbInterface.GetSytarexCards();
                    getSytarexCardsAsync.Wait();
                    List<SytarexCards> getSytarexCards = getSytarexCardsAsync.Result;
                    return JsonUtilities.SerializeObject(getSytarexCards);

                case "GetSytarexTypes":
                    Task<List<SytarexTypes>> getSytarexTypesAsync = DbInterface.GetSytarexTypes();
                    getSytarexTypesAsync.Wait();
                    List<SytarexTypes> getSytarexTypes = getSytarexTypesAsync.Result;
                    return JsonUtilities.SerializeObject(getSytarexTypes);

                case "GetSytarexResultTypes":
                    Task<List<SytarexResults>> getSytarexResultTypesAsync = DbInterface.GetSytarexResultTypes();
                    getSytarexResultTypesAsync.Wait();
                    List<SytarexResults> getSytarexResultTypes = getSytarexResultTypesAsync.Result;
                    return JsonUtilities.SerializeObject(getSytarexResultTypes);

                case "GetAttendanceStatusTypes":
                    Task<List<AttendanceStatusType>> getAttendanceStatusTypesAsync = DbInterface.GetAttendanceStatusTypes();
                    getAttendanceStatusTypesAsync.Wait();
                    List<AttendanceStatusType> getAttendanceStatusTypes = getAttendanceStatusTypesAsync.Result;
                    return JsonUtilities.SerializeObject(getAttendanceStatusTypes);

                case "GetUserTagTypes":
                    Task<List<UserTagTypes>> getUserTagTypesAsync = DbInterface.GetUserTagTypes();
                    getUserTagTypesAsync.Wait();
                    List<UserTagTypes> getUserTagTypes = getUserTagTypesAsync.Result;
                    return JsonUtilities.SerializeObject(getUserTagTypes);

                case "GetUserTags":
                    Task<List<UserTags>> getUserTagsAsync = DbInterface.GetUserTags();
                    getUserTagsAsync.Wait();
                    List<UserTags> getUserTags = getUserTagsAsync.Result;
                    return JsonUtilities.SerializeObject(getUserTags);

                case "GetUserRoles":
                    Task<List<UserRoles>> getUserRolesAsync = DbInterface.GetUserRoles();
                    getUserRolesAsync.Wait();
                    List<UserRoles> getUserRoles = getUserRolesAsync.Result;
                    return JsonUtilities.SerializeObject(getUserRoles);

                case "GetMemberCategoryMutations":
                    // The endpoint name says Mutations while the query and model are the member
                    // category changelog. Clients must use the endpoint name exactly as written
                    // here.
                    Task<List<MemberCategoryChangeLogs>> getMemberCategoryMutationsAsync = DbInterface.GetMemberCategoryChangelog();
                    getMemberCategoryMutationsAsync.Wait();
                    List<MemberCategoryChangeLogs> getMemberCategoryMutations = getMemberCategoryMutationsAsync.Result;
                    return JsonUtilities.SerializeObject(getMemberCategoryMutations);

                // This endpoint name has no "Get" prefix, so clients must request it exactly as
                // "Settings".
                case "Settings":
                    Task<List<Setting>> getSettingsAsync = DbInterface.GetSettingsAsync();
                    getSettingsAsync.Wait();
                    List<Setting> getSettings = getSettingsAsync.Result;
                    return JsonUtilities.SerializeObject(getSettings);

                // The history endpoints from here on use the same pattern. Each one serializes the
                // full list its query returns into a single string.
                case "GetSalesDataHistory":
                    Task<List<SalesDataHistory>> fetchSalesDataHistoryTask = DbInterface.GetSalesDataHistory();
                    fetchSalesDataHistoryTask.Wait();
                    List<SalesDataHistory> fetchedSalesDataHistory = fetchSalesDataHistoryTask.Result;
                    return JsonUtilities.SerializeObject(fetchedSalesDataHistory);

                case "GetWalletTransactionHistory":
                    Task<List<WalletTransactionHistory>> fetchWalletTransactionHistoryTask = DbInterface.GetWalletTransactionHistory();
                    fetchWalletTransactionHistoryTask.Wait();
                    List<WalletTransactionHistory> fetchedWalletTransactionHistory = fetchWalletTransactionHistoryTask.Result;
                    return JsonUtilities.SerializeObject(fetchedWalletTransactionHistory);

                // The endpoint is named for ammunition handouts, but the query and model are the
                // weapons handout history. Clients request it by the endpoint name, while the data
                // comes from GetWeaponsHandoutHistory.
                case "GetAmmunitionHandoutHistory":
                    Task<List<WeaponsHandoutHistory>> fetchWeaponsHandoutHistoryTask = DbInterface.GetWeaponsHandoutHistory();
                    fetchWeaponsHandoutHistoryTask.Wait();
                    List<WeaponsHandoutHistory> fetchedWeaponsHandoutHistory = fetchWeaponsHandoutHistoryTask.Result;
                    return JsonUtilities.SerializeObject(fetchedWeaponsHandoutHistory);

                case "GetIntroduceeRegister":
                    Task<List<IntroduceeRegister>> fetchIntroduceeRegisterTask = DbInterface.GetIntroduceeRegister();
                    fetchIntroduceeRegisterTask.Wait();
                    List<IntroduceeRegister> fetchedIntroduceeRegister = fetchIntroduceeRegisterTask.Result;
                    return JsonUtilities.SerializeObject(fetchedIntroduceeRegister);

                case "GetAttendanceHistory":
                    Task<List<AttendanceHistory>> fetchAttendanceHistoryTask = DbInterface.GetAttendanceHistory();
                    fetchAttendanceHistoryTask.Wait();
                    List<AttendanceHistory> fetchAttendanceHistory = fetchAttendanceHistoryTask.Result;
                    return JsonUtilities.SerializeObject(fetchAttendanceHistory);

                // Unknown names throw here only to reach the shared catch. That catch logs the
                // requested name in the message and returns null, the same result as a database
                // failure.
                default:
                    throw new InvalidOperationException($"Invalid request body! This request does not have any correcsponding handler. Requested: {endpoint}");
            }
        }
        catch (Exception ex)
        {
            // The log line records the exception message and the exception's own stack trace.
            // StackTrace(true) adds the current call stack, with file and line details where
            // symbols are available. The entry is written at the Log.INFO level.
            Log.WriteLine($"Exception occured on {nameof(DeltaSyncServer)}->{nameof(HandleGetRequest)} - Message: {ex.Message} - {ex.StackTrace}", Log.INFO, new StackTrace(true));
            // Null is the single failure signal for every endpoint, so callers must check for it
            // before sending a response body.
            return null;
        }
    }
}
