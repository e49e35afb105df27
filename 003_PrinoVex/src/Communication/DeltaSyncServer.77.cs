/*
 * Answers a client's delta-connect request by pushing data back to it, one JSON message per
 * record. The request payload supplies a RequestId, and each record is sent on a channel named
 * from that id plus a per-table suffix. Change sets come from App.Engine, and reference and
 * settings tables come from a fresh SettingsManager. The calls run strictly in order, each awaited
 * before its records are sent. After the last table, App.Engine.DeltaSyncSendCompleted is called,
 * and it is called again in the finally block.
 */
#nullable disable
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Threading;


namespace PrinoVex.Communication;

partial class DeltaSyncServer
{
    // URI's to be handled
    private const string URI_DELTA_CONNECT = "DELTA_CONNECT";



    /// <summary>
    /// Because this is async void, the caller gets no task to await or observe, so the catch below,
    /// which takes every Exception, is the only place failures surface. Work after the first await
    /// continues on whatever context resumes it.
    /// </summary>
    public async void OnAsyncClientConnect(ClientServerRequest request)
    {
        // Same object as the App.Engine used for the completion calls further down; only the local
        // name differs.
        var syncEngine = App.Engine;
        
        // With CancellationToken.None, the GetCaliber call cannot be cancelled from here once
        // started.
        var ct = CancellationToken.None;
        try
        {
            // Only URI_DELTA_CONNECT does any work; any other Request value skips the switch, and
            // only the finally block runs.
            switch (request.Request)
            {
                case URI_DELTA_CONNECT:
                    // The RequestId read here prefixes every channel name below. If the payload
                    // deserializes to null, the first Send that reads RequestId throws, the catch
                    // logs it, and records already sent stay sent.
                    RequestDeltaSyncClientConnect _deltaConnectClient = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(request.Data);

                    // Member changes go first. For RequestId "abc", each member goes out as its
                    // own message on "abc_Members".
                    var membersToUpload = await syncEngine.GetMemberDeltaChanges();
                    foreach (ShooterDataModel member in membersToUpload)
                    {
                        var upSyncMember = JsonConvert.SerializeObject(member);
                        // Channel names are case-sensitive strings: "_Members" here is capitalised
                        // while most later suffixes are lower case, so the receiving side must
                        // match each one exactly.
                        Send(upSyncMember, $"{_deltaConnectClient.RequestId}_Members");
                    }
                    // Attendance changes follow the members, on "<RequestId>_Attendance".
                    var attendToUpload = await syncEngine.GetAttendanceDeltaChanges();
                    foreach (Attendance attend in attendToUpload)
                    {
                        var upSyncAttend = JsonConvert.SerializeObject(attend);
                        Send(upSyncAttend, $"{_deltaConnectClient.RequestId}_Attendance");
                    }

                    // A new SettingsManager is created on each request and serves all the
                    // reference tables below. Unlike the engine's Get...Changes calls, its getters
                    // take no change marker.
                    SettingsManager settingsManager = new SettingsManager();

                    // Called with key 0 and the uncancellable token from above; every returned
                    // caliber is sent on "<RequestId>_Calibers".
                    var calibersToUpload = await settingsManager.GetCaliber(key: 0, ct);
                    foreach (var caliber in calibersToUpload)
                    {
                        var upSyncCaliber = JsonConvert.SerializeObject(caliber);
                        Send(upSyncCaliber, $"{_deltaConnectClient.RequestId}_Calibers");
                    }
                    // Suffix "_calibertypes" is all lower case, unlike "_Calibers" just above.
                    var calibertypesToUpload = await settingsManager.GetCaliberTypes();
                    foreach (var calibertype in calibertypesToUpload)
                    {
                        var upSyncCalibertype = JsonConvert.SerializeObject(calibertype);
                        Send(upSyncCalibertype, $"{_deltaConnectClient.RequestId}_calibertypes");
                    }
                    // GetAmmunition is called with 0, the same value passed as the key to
                    // GetCaliber.
                    var ammosToUpload = await settingsManager.GetAmmunition(0);
                    foreach (var ammo in ammosToUpload)
                    {
                        var upSyncAmmo = JsonConvert.SerializeObject(ammo);
                        Send(upSyncAmmo, $"{_deltaConnectClient.RequestId}_ammunition");
                    }
                    // Each category record is sent on "<RequestId>_ammocategories".
                    var ammocatToUpload = await settingsManager.GetAmmunitionCategories();
                    foreach (var ammoCat in ammocatToUpload)
                    {
                        var upSyncCat = JsonConvert.SerializeObject(ammoCat);
                        Send(upSyncCat, $"{_deltaConnectClient.RequestId}_ammocategories");
                    }
                    // The suffix "_attendancestattsChanged" is spelled exactly as the receiver
                    // must expect it.
                    var attendtattsToUpload = await settingsManager.GetAttendanceStatusTypes();
                    foreach (var stats in attendtattsToUpload)
                    {
                        var upSyncStats = JsonConvert.SerializeObject(stats);
                        Send(upSyncStats, $"{_deltaConnectClient.RequestId}_attendancestattsChanged");
                    }
                    var memberCatToUpload = await settingsManager.GetMemberCategories();
                    foreach (var memberCat in memberCatToUpload)
                    {
                        var upSyncMemberCat = JsonConvert.SerializeObject(memberCat);
                        Send(upSyncMemberCat, $"{_deltaConnectClient.RequestId}_membercategories");
                    }
                    // Target records go on "<RequestId>_targets".
                    var targetToUpload = await settingsManager.GetTarget();
                    foreach (var target in targetToUpload)
                    {
                        var upSyncTarget = JsonConvert.SerializeObject(target);
                        Send(upSyncTarget, $"{_deltaConnectClient.RequestId}_targets");
                    }
                    var roleToUpload = await settingsManager.GetUserRoles();
                    foreach (var role in roleToUpload)
                    {
                        var upSyncRole = JsonConvert.SerializeObject(role);
                        Send(upSyncRole, $"{_deltaConnectClient.RequestId}_roles");
                    }
                    // Weapon categories go out before weapon types and before the weapons
                    // themselves.
                    var wepcatToUpload = await settingsManager.GetWeaponCategory();
                    foreach (var wepcat in wepcatToUpload)
                    {
                        var upSyncWepcat = JsonConvert.SerializeObject(wepcat);
                        Send(upSyncWepcat, $"{_deltaConnectClient.RequestId}_weaponcategories");
                    }
                    // This sends GetSytarexResults under "_iccresults". The same getter is called
                    // again further down under "_sytarexResult", so each result record goes out
                    // twice on two channels.
                    var icctypToUpload = await settingsManager.GetSytarexResults();
                    foreach (var icctyp in icctypToUpload)
                    {
                        var upSyncIcctyp = JsonConvert.SerializeObject(icctyp);
                        Send(upSyncIcctyp, $"{_deltaConnectClient.RequestId}_iccresults");
                    }
                    var wepTypeToUpload = await settingsManager.GetWeaponType();
                    foreach (var wepType in wepTypeToUpload)
                    {
                        var upSyncWepType = JsonConvert.SerializeObject(wepType);
                        Send(upSyncWepType, $"{_deltaConnectClient.RequestId}_weapontypes");
                    }
                    // Tag types are sent before the tags, which go on "_usertag".
                    var userTagTypesToUpload = await settingsManager.GetUserTagTypes();
                    foreach (var userTagTypes in userTagTypesToUpload)
                    {
                        var upSyncUserTagTypes = JsonConvert.SerializeObject(userTagTypes);
                        Send(upSyncUserTagTypes, $"{_deltaConnectClient.RequestId}_usertagtypes");
                    }
                    var userTagToUpload = await settingsManager.GetUserTags();
                    foreach (var userTag in userTagToUpload)
                    {
                        var upSyncUserTag = JsonConvert.SerializeObject(userTag);
                        Send(upSyncUserTag, $"{_deltaConnectClient.RequestId}_usertag");
                    }
                    // Weapons go after their categories and types.
                    var weaponsToUpload = await settingsManager.GetWeapons();
                    foreach (var weapon in weaponsToUpload)
                    {
                        var upSyncweapon = JsonConvert.SerializeObject(weapon);
                        Send(upSyncweapon, $"{_deltaConnectClient.RequestId}_weapons");
                    }
                    // ALL is passed for the period and for both category filters, so no filter
                    // narrows the canteen items here.
                    var canteenitemToUpload = await settingsManager.GetCanteenItems(CalculateTimePeriod.ALL, AmmunitionCategoryFilter.ALL_CATEGORIES, WeaponCategoryFilter.ALL_CATEGORIES);
                    foreach (var canteenitem in canteenitemToUpload)
                    {
                        var upSyncCanteen = JsonConvert.SerializeObject(canteenitem);
                        Send(upSyncCanteen, $"{_deltaConnectClient.RequestId}_canteenitems");
                    }
                    // General settings, distinct from the per-user settings sent later on
                    // "_userSettings".
                    var settingsToUpload = await settingsManager.GetSettings();
                    foreach (var setting in settingsToUpload)
                    {
                        var upSyncSetting = JsonConvert.SerializeObject(setting);
                        Send(upSyncSetting, $"{_deltaConnectClient.RequestId}_settings");
                    }
                    // Control returns to the engine for introducee register changes, placed
                    // between the settings tables rather than with the other engine change sets.
                    var introduceeRegisterToUpload = await syncEngine.GetIntroduceeRegisterChanges();
                    foreach (var introduceeRegister in introduceeRegisterToUpload)
                    {
                        var upSyncIntroduceeRegister = JsonConvert.SerializeObject(introduceeRegister);
                        Send(upSyncIntroduceeRegister, $"{_deltaConnectClient.RequestId}_introduceeregister");
                    }
                    // In-progress attendance from the engine, on
                    // "<RequestId>_inprogressattendance".
                    var inprogressAttendanceToUpload = await syncEngine.GetInprogressAttendanceSync();
                    foreach (var inprogressAttendanceSync in inprogressAttendanceToUpload)
                    {
                        var upSyncInprogressAttendance = JsonConvert.SerializeObject(inprogressAttendanceSync);
                        Send(upSyncInprogressAttendance, $"{_deltaConnectClient.RequestId}_inprogressattendance");
                    }
                    // Card records go on "_sytarexCards".
                    var cardsToUpload = await settingsManager.GetSytarexCards();
                    foreach (var card in cardsToUpload)
                    {
                        var upSyncCard = JsonConvert.SerializeObject(card);
                        Send(upSyncCard, $"{_deltaConnectClient.RequestId}_sytarexCards");
                    }
                    // Second GetSytarexResults call; its records were already sent on
                    // "_iccresults".
                    var sytarexResultsToUpload = await settingsManager.GetSytarexResults();
                    foreach (var results in sytarexResultsToUpload)
                    {
                        var upSyncResult = JsonConvert.SerializeObject(results);
                        Send(upSyncResult, $"{_deltaConnectClient.RequestId}_sytarexResult");
                    }
                    var sytarexTypesToUpload = await settingsManager.GetSytarexTypes();
                    foreach (var types in sytarexTypesToUpload)
                    {
                        var upSyncTypes = JsonConvert.SerializeObject(types);
                        Send(upSyncTypes, $"{_deltaConnectClient.RequestId}_sytarexTypes");
                    }
                    // Per-user settings are the last table read through settingsManager.
                    var userSettingsToUpload = await settingsManager.GetUserSettings();
                    foreach (var settings in userSettingsToUpload)
                    {
                        var upSyncSettings = JsonConvert.SerializeObject(settings);
                        Send(upSyncSettings, $"{_deltaConnectClient.RequestId}_userSettings");
                    }

                    // The remaining change sets, all history tables, come from the engine.
                    var walletTransactionsToUpload = await syncEngine.GetWalletTransactionHistoryChanges();
                    foreach (var walletTransactions in walletTransactionsToUpload)
                    {
                        var upSyncwalletTransactions = JsonConvert.SerializeObject(walletTransactions);
                        Send(upSyncwalletTransactions, $"{_deltaConnectClient.RequestId}_walletTransactionHistory");
                    }
                    // The suffix "_SalesDataHistory" starts with a capital letter.
                    var salesDataHistoryToUpload = await syncEngine.GetSalesDataHistoryChanges();
                    foreach (var salesDatahistory in salesDataHistoryToUpload)
                    {
                        var upSyncsalesDataHistory = JsonConvert.SerializeObject(salesDatahistory);
                        Send(upSyncsalesDataHistory, $"{_deltaConnectClient.RequestId}_SalesDataHistory");
                    }
                    var attendanceHistoryToUpload = await syncEngine.GetAttendanceHistoryChanges();
                    foreach (var attendanceHistory in attendanceHistoryToUpload)
                    {
                        var upSyncattendanceHistory = JsonConvert.SerializeObject(attendanceHistory);
                        Send(upSyncattendanceHistory, $"{_deltaConnectClient.RequestId}_attendanceHistory");
                    }
                    var introduceeRegisterHistoryToUpload = await syncEngine.GetIntroduceeRegisterHistoryChanges();
                    foreach (var introduceeRegisterHistory in introduceeRegisterHistoryToUpload)
                    {
                        var upSyncintroduceeRegisterHistory = JsonConvert.SerializeObject(introduceeRegisterHistory);
                        // The suffix "_introduceEregisterHistory" has a capital E in the middle,
                        // and receivers must match it exactly.
                        Send(upSyncintroduceeRegisterHistory, $"{_deltaConnectClient.RequestId}_introduceEregisterHistory");
                    }
                    // Weapon handout history is the last table sent.
                    var weaponsHandoutHistoryToUpload = await syncEngine.GetWeaponsHandoutHistoryChanges();
                    foreach (var weaponsHandoutHistory in weaponsHandoutHistoryToUpload)
                    {
                        var upSyncweaponsHandoutHistory = JsonConvert.SerializeObject(weaponsHandoutHistory);
                        Send(upSyncweaponsHandoutHistory, $"{_deltaConnectClient.RequestId}_weaponsHandoutHistory");
                    }
                    // Reached only after every getter and Send returned without throwing. The
                    // finally block then calls DeltaSyncSendCompleted a second time.
                    App.Engine.DeltaSyncSendCompleted();
                    break;

            }

        }
        catch (Exception ex)
        {
            // On failure the completion call happens here and again in finally, so the engine is
            // signalled whichever table failed.
            App.Engine.DeltaSyncSendCompleted();
            // Only ex.Message is logged; the stack trace and the table that failed are not
            // recorded.
            _Log.LogError($"at {nameof(OnAsyncClientConnect)} ({ex.Message}).");
        }
        finally
        {
            // Runs on every path, including requests whose Request value matched no case, so
            // DeltaSyncSendCompleted is called even when nothing was sent.
            App.Engine.DeltaSyncSendCompleted();
            // The IsEnabled check keeps the interpolated message from being built when Debug
            // logging is off.
            if (_Log.IsEnabled(LogLevel.Debug))
                _Log.LogDebug($"{nameof(OnAsyncClientConnect)} completed.");
        }
    }
}
