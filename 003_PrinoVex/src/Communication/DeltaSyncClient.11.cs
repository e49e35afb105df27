/*
 * Pulls data from a sync server and writes it into the local database, sending each request to a
 * primary server with a fallback to a backup server. Each request method first asks whether a
 * backup address is configured, then reads the shared `_useBackupServer` flag. If the flag is not
 * set, the method tries the primary server and sets the flag when the request fails. Nothing in
 * these methods clears the flag again, so after one fallback the later calls here go straight to
 * the backup client. SyncData fetches every changed record set for a date, saves them in a fixed
 * order and then records when the sync ran.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using PrinoVex.Communication;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Newtonsoft.Json;
using Microsoft.Maui.Controls;
using System.Diagnostics;
using System.IO.Hashing;
using PrinoVex.Data;
using PrinoVex.Database;
using SQLite;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Inherits the HTTP clients, the server addresses and the `_useBackupServer` flag from
    /// SyncClient, and every request method below shares that flag.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Sends the user id and collected type as query values in a GET request. Any non-success
        /// reply throws, and the method returns no value.
        /// </summary>
        [Obsolete]
        public async Task ConfirmCollectAmmunition(int userId, CollectedType type)
        {
            var query = new { userId, type };
            var url = AddQueryString($"{ServerAddress}/Sync/ConfirmCollectAmmunition", query);

            HttpResponseMessage response;
            // With no backup address configured, only the primary client is used, and its
            // exceptions go straight to the caller.
            if (string.IsNullOrEmpty(BackupServerAddress))
                response = await _httpClient.GetAsync(url);
            else
            {
                // Once an earlier call has set the flag, the primary server is skipped entirely.
                if (_useBackupServer)
                    response = await _httpClientBackup.GetAsync(url);
                else
                {
                    try
                    {
                        response = await _httpClient.GetAsync(url);
                        // This check runs only after the primary request has returned, whatever
                        // its status code. If ValidateUrl throws a timeout or
                        // HttpRequestException, the catch below also runs and the request goes to
                        // the backup a second time.
                        if (await ValidateUrl(ServerAddress))
                        {
                            _useBackupServer = false;
                        }
                    }
                    catch (Exception ex) when (ex is TaskCanceledException || ex is HttpRequestException)
                    {
                        Debug.WriteLine("Use backup server");
                        _useBackupServer = true;
                        // `url` still holds the primary address, so it is built again from
                        // BackupServerAddress with the same query values.
                        url = AddQueryString($"{BackupServerAddress}/Sync/ConfirmCollectAmmunition", query);
                        response = await _httpClientBackup.GetAsync(url);
                    }
                }
            }
            // A non-success status from whichever server answered throws HttpRequestException
            // here. Status errors never trigger the backup fallback.
            response.EnsureSuccessStatusCode();

            var json = await response.Content.ReadAsStringAsync();
            var result = JsonConvert.DeserializeObject(json);
        }

        /// <summary>
        /// Fetches a user's attendance records starting from `dateFrom`, with `dateUntil` optional.
        /// The server response is deserialized into Attendance objects.
        /// </summary>
        [Obsolete]
        public async Task<List<Attendance>> GetSyncAttendanceHistory(int userId, DateTime dateFrom, DateTime? dateUntil = null)
        {
            // `dateUntil` is passed even when null, along with the two other values.
            var query = new { userId, dateFrom, dateUntil };
            var url = AddQueryString($"{ServerAddress}/Sync/GetSyncAttendanceHistory", query);

            HttpResponseMessage response;
            if (string.IsNullOrEmpty(BackupServerAddress))
                response = await _httpClient.GetAsync(url);
            else
            {
                if (_useBackupServer)
                    response = await _httpClientBackup.GetAsync(url);
                else
                {
                    try
                    {
                        response = await _httpClient.GetAsync(url);
                        if (await ValidateUrl(ServerAddress))
                        {
                            _useBackupServer = false;
                        }
                    }
                    catch (TaskCanceledException ex)
                    {
                        Debug.WriteLine("Use backup server");
                        _useBackupServer = true;
                        response = await _httpClientBackup.GetAsync(url);
                    }
                }
            }
            response.EnsureSuccessStatusCode();

            var json = await response.Content.ReadAsStringAsync();
            // A body of JSON `null` yields a null list rather than an empty one.
            var result = JsonConvert.DeserializeObject<List<Attendance>>(json);

            return result;
        }

        /// <summary>
        /// Posts the whole tag list as a JSON body. It uses the same primary-then-backup order as
        /// the other requests, with fallback on timeout only.
        /// </summary>
        [Obsolete]
        public async Task<bool> UploadUserTags(List<UserTags> userTags)
        {
            var url = $"{ServerAddress}/Sync/UploadUserTags";

            HttpResponseMessage response;
            if (string.IsNullOrEmpty(BackupServerAddress))
                response = await _httpClient.PostAsJsonAsync(url, userTags);
            else
            {
                if (_useBackupServer)
                    response = await _httpClientBackup.PostAsJsonAsync(url, userTags);
                else
                {
                    try
                    {
                        response = await _httpClient.PostAsJsonAsync(url, userTags);
                        if (await ValidateUrl(ServerAddress))
                        {
                            _useBackupServer = false;
                        }
                    }
                    catch (TaskCanceledException ex)
                    {
                        Debug.WriteLine("Use backup server");
                        _useBackupServer = true;
                        response = await _httpClientBackup.PostAsJsonAsync(url, userTags);
                    }
                }
            }
            // Any non-success reply throws here, so the method never returns false. A caller sees
            // either true or an exception.
            response.EnsureSuccessStatusCode();

            return true;
        }

        /// <summary>
        /// Downloads the server's user tags with a GET request and deserializes them from JSON.
        /// Fallback to the backup happens on timeout only.
        /// </summary>
        [Obsolete]
        public async Task<List<UserTags>> GetSyncUserTags()
        {
            var url = $"{ServerAddress}/Sync/GetSyncUserTags";

            HttpResponseMessage response;
            if (string.IsNullOrEmpty(BackupServerAddress))
                response = await _httpClient.GetAsync(url);
            else
            {
                if (_useBackupServer)
                    response = await _httpClientBackup.GetAsync(url);
                else
                {
                    try
                    {
                        response = await _httpClient.GetAsync(url);
                        if (await ValidateUrl(ServerAddress))
                        {
                            _useBackupServer = false;
                        }
                    }
                    catch (TaskCanceledException ex)
                    {
                        Debug.WriteLine("Use backup server");
                        _useBackupServer = true;
                        response = await _httpClientBackup.GetAsync(url);
                    }
                }
            }
            response.EnsureSuccessStatusCode();

            var json = await response.Content.ReadAsStringAsync();
            var result = JsonConvert.DeserializeObject<List<UserTags>>(json);

            return result;
        }

        /// <summary>
        /// Fetches a list of MemberChangedDateResponse from the server. Fallback to the backup
        /// happens on timeout only.
        /// </summary>
        [Obsolete]
        public async Task<List<MemberChangedDateResponse>> GetUsersSynced()
        {
            var url = $"{ServerAddress}/Sync/GetUsersSynced";

            HttpResponseMessage response;
            if (string.IsNullOrEmpty(BackupServerAddress))
                response = await _httpClient.GetAsync(url);
            else
            {
                if (_useBackupServer)
                    response = await _httpClientBackup.GetAsync(url);
                else
                {
                    try
                    {
                        response = await _httpClient.GetAsync(url);
                        if (await ValidateUrl(ServerAddress))
                        {
                            _useBackupServer = false;
                        }
                    }
                    catch (TaskCanceledException ex)
                    {
                        Debug.WriteLine("Use backup server");
                        _useBackupServer = true;
                        response = await _httpClientBackup.GetAsync(url);
                    }
                }
            }
            response.EnsureSuccessStatusCode();

            var json = await response.Content.ReadAsStringAsync();
            var result = JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(json);

            return result;
        }

        /// <summary>
        /// Runs a full incremental sync for `date`. User data is synced first, then all the change
        /// sets are fetched one after another, and finally each set is saved. Returns true when
        /// every step finishes, and any failure surfaces as an exception instead of false.
        /// </summary>
        public async Task<bool> SyncData(DateTime? date, string syncDate = "")
        {
            // This finishes, including anything it stores, before any other set is fetched. A
            // later fetch failure does not undo it.
            await SyncUserData(date);

            // All fetches complete before the first save. If any fetch throws, none of these sets
            // is written and LastUpdatedDate keeps its old value.
            var memberCategories = await GetChangedMemberCategories(date);
            var weaponTypes = await GetChangedWeaponTypes(date);
            var weaponCategories = await GetChangedWeaponCategories(date);
            var calibers = await GetChangedCalibers(date);
            var caliberTypes = await GetChangedCaliberTypes(date);
            var ammunitionCategories = await GetChangedAmmunitionCategories(date);
            var ammunitions = await GetChangedAmmunition(date);
            var attendanceStatusTypes = await GetChangedAttendanceStatusTypes(date);
            var walletTransactionHistory = await GetChangedWalletTransactionHistory(date);
            var salesDataHistory = await GetChangedSalesDataHistory(date);
            var attendanceHistory = await GetChangedAttendanceHistory(date);
            var targets = await GetChangedTargets(date);
            var userRoles = await GetChangedUserRoles(date);
            var userTagTypes = await GetChangedUserTagTypes(date);
            var userTags = await GetChangedUserTags(date);
            var weapons = await GetChangedWeapons(date);
            var canteenItems = await GetChangedCanteenItems(date);
            var weaponsHandoutHistory = await GetChangedWeaponsHandoutHistory(date);
            var introduceeRegisters = await GetChangedIntroduceeRegisters(date);
            var sytarexTypes = await GetChangedSytarexTypes(date);
            var sytarexCards = await GetChangedSytarexCards(date);
            var sytarexResults = await GetChangedSytarexResults(date);
            var settings = await GetChangedSettings(date);
            var userSettings = await GetChangedUserSettings(date);

            // Records are saved one at a time, in the order they were fetched. If a save throws,
            // the records saved before it stay stored and the date below is not written.
            foreach (var item in memberCategories) await App.Engine.Database.SaveMemberCategories(item, true);
            foreach (var item in weaponTypes) await App.Engine.Database.SaveWeaponType(item, true);
            foreach (var item in weaponCategories) await App.Engine.Database.SaveWeaponCategory(item, true);
            foreach (var item in calibers) await App.Engine.Database.SaveCaliber(item, true);
            foreach (var item in caliberTypes) await App.Engine.Database.SaveCaliberType(item, true);
            foreach (var item in ammunitionCategories) await App.Engine.Database.SaveAmmunitionCategory(item, true);
            foreach (var item in ammunitions) await App.Engine.Database.SaveAmmunition(item, true);
            foreach (var item in attendanceStatusTypes) await App.Engine.Database.SaveAttendanceStatusType(item, true);
            // The wallet transaction history goes to the engine as a whole collection in one call,
            // unlike the other sets, which are saved one item at a time.
            await App.Engine.PP_UpdateWalletTransactionHistory(walletTransactionHistory, true);
            // Sales records pass through the engine's own update method, not straight to the
            // database.
            foreach (var item in salesDataHistory) await App.Engine.PP_UpdateSalesDataHistory(item, true);
            foreach (var item in attendanceHistory) await App.Engine.Database.SaveAttendanceHistory(item, true);
            foreach (var item in targets) await App.Engine.Database.SaveTarget(item, true);
            // User roles are saved before user tag types, user tags and weapons.
            foreach (var userRole in userRoles)
            {
                await App.Engine.Database.SaveUserRole(userRole, true);
            }
            foreach (var item in userTagTypes) await App.Engine.Database.SaveUserTagTypes(item, true);
            foreach (var item in userTags) await App.Engine.Database.SaveUserTags(item, true);
            foreach (var item in weapons) await App.Engine.Database.SaveWeaponAsync(item, true);
            foreach (var item in canteenItems) await App.Engine.Database.SaveCanteenItem(item, true);
            foreach (var item in weaponsHandoutHistory) await App.Engine.Database.SaveWeaponsHandoutHistory(item, true);
            foreach (var item in introduceeRegisters) await App.Engine.Database.SaveIntroduceeRegister(item, true);
            foreach (var item in sytarexTypes) await App.Engine.Database.SaveSytarexTypes(item, true);
            foreach (var item in sytarexCards) await App.Engine.Database.SaveSytarexCards(item, true);
            foreach (var item in sytarexResults) await App.Engine.Database.SaveSytarexResults(item, true);
            foreach (var item in settings) await App.Engine.Database.SaveSetting(item, true);
            // User settings are the last set written, after the general settings.
            foreach (var item in userSettings) await App.Engine.Database.SaveUserSettings(item, true);

            // Stored as a local-time string in the current culture's format, so reading it back
            // depends on parsing with that same culture. The timestamp is taken after all saves
            // have finished.
            await App.Engine.Database.UpdateSettingAsync("LastUpdatedDate", DateTime.Now.ToString());

            // Reached only when every fetch and save succeeded.
            return true;
        }
    }
}
