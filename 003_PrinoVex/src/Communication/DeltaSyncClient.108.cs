/*
 * Routes delta sync replies into the local database. The handler reads the operation name from the
 * message envelope and deserializes the JSON in the body data into the matching model type. It
 * then passes the result to the InsertOrReplaceNewerRecord method of the DataContext table with
 * the matching name. Membership date replies also push new expiry dates into any open member
 * details window. Two weapon handout replies carry a single record, which is wrapped in a
 * one-element collection before it is stored. An operation name that matches no case is ignored.
 */
using System;
using System.Collections.Generic;
using PrinoVex.Database;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Environment;
using PrinoVex.Localization;
using PrinoVex.Logging;
using PrinoVex.Windows;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Syncfusion.Maui.PdfViewer;

namespace PrinoVex.Communication;

/// <summary>
/// Overrides only the base message handler, so every reply this client handles goes through the
/// switch below.
/// </summary>
internal class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Hanlde the message event only if it is one of the delta sync operations.
    /// </summary>
    /// <param name="sender">The individual that has sent the event.</param>
    /// <param name="e">the delta message containing the response from the server.</param>
    protected override async void WebSocketConnection_HandleMessage(object? sender, DeltaSyncResponseEventArgs e)
    {
        // The null-conditional chain turns a message without DeltaMessage or Envelope into null,
        // which matches no case, so the message has no effect. Because the handler is async void,
        // whatever raises the event does not wait for the database writes below to finish.
        switch (e.DeltaMessage?.Envelope?.Body.Operation)
        {
            case "Response_GetMembershipDate":
                // The expiry dates are stored first, and windows are refreshed only when the
                // update returns true. A false result leaves open windows showing their previous
                // dates.
                var result = await DataContext.Members.UpdateMembershipExpirationDate(e.DeltaMessage.Envelope.Body.Data);
                if (result)
                {
                    // The same body data is deserialized again here to get the per-member entries.
                    // JSON that yields null becomes an empty list, so the loop then does nothing.
                    var memberDates =
                        JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(e.DeltaMessage.Envelope.Body.Data) ?? [];

                    foreach (var memberDate in memberDates)
                    {
                        // FromMid is resolved to the stored member so that the window lookup below
                        // can use its MemberId.
                        var member = await DataContext.Members.GetUserByMemberId(memberDate.FromMid);
                        var browserWindow = App.FindWindow(member.MemberId);

                        // Only a window whose current page is a MemberDetails page gets the new
                        // date. A member with no open window, or with a window showing another
                        // page, is skipped.
                        if (browserWindow?.Page is MemberDetails memberDetails)
                        {
                            memberDetails.UpdateMembershipExpireDate(memberDate.ValidUntil);
                        }
                    }
                }
                break;
            case "Response_GetAttendance":
                // Most cases from here on follow one pattern. They deserialize a list of the model
                // type, fall back to an empty list when the JSON yields null, and pass the list to
                // the table of the matching name, discarding the return value.
                var userAttendances = JsonConvert.DeserializeObject<List<Attendance>>(e.DeltaMessage.Envelope.Body.Data) ?? [];

                _ = await DataContext.Attendance.InsertOrReplaceNewerRecord(userAttendances);

                // The list was already stored above, so this only ends the handler early. Since no
                // code follows the switch, returning here has the same effect as the break below.
                if (userAttendances == null || userAttendances.Count == 0)
                    return;

                break;
            case "Response_GetCalibers":
                // Calibers and caliber types come in separate operations and go to separate
                // tables, Calibers and CaliberTypes.
                var calibers = JsonConvert.DeserializeObject<List<Caliber>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.Calibers.InsertOrReplaceNewerRecord(calibers);
                break;
            case "Response_GetCaliberTypes":
                var caliberTypes = JsonConvert.DeserializeObject<List<CaliberTypes>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.CaliberTypes.InsertOrReplaceNewerRecord(caliberTypes);
                break;
            case "Response_GetAmmoCategories":
                var ammoCategories = JsonConvert.DeserializeObject<List<AmmunitionCategories>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.AmmunitionCategories.InsertOrReplaceNewerRecord(ammoCategories);
                break;
            case "Response_GetAmmo":
                // Ammunition categories and ammunition rows are likewise separate replies, stored
                // in AmmunitionCategories and Ammunition.
                var ammo = JsonConvert.DeserializeObject<List<Ammunition>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.Ammunition.InsertOrReplaceNewerRecord(ammo);
                break;
            case "Response_GetWallet":
                var walletTransactions = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.WalletTransactionHistory.InsertOrReplaceNewerRecord(walletTransactions);
                break;
            case "Response_GetSales":
                // Sales history rows are deserialized as SalesDataHistory and stored in the table
                // of the same name.
                var products = JsonConvert.DeserializeObject<List<SalesDataHistory>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.SalesDataHistory.InsertOrReplaceNewerRecord(products);
                break;
            case "Response_GetAttendanceHistory":
                var attendancesHistory = JsonConvert.DeserializeObject<List<AttendanceHistory>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.AttendanceHistory.InsertOrReplaceNewerRecord(attendancesHistory);
                break;
            case "Response_GetAttendanceStatusTypes":
                var attendanceStatusTypes = JsonConvert.DeserializeObject<List<AttendanceStatusType>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.AttendanceStatusTypes.InsertOrReplaceNewerRecord(attendanceStatusTypes);
                break;
            case "Response_GetMemberCategories":
                var memberCategories = JsonConvert.DeserializeObject<List<MemberCategories>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.MemberCategories.InsertOrReplaceNewerRecord(memberCategories);
                break;
            case "Response_GetTargets":
                var targets = JsonConvert.DeserializeObject<List<Target>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.Targets.InsertOrReplaceNewerRecord(targets);
                break;
            case "Response_GetUserRoles":
                var userRoles = JsonConvert.DeserializeObject<List<UserRoles>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.UserRoles.InsertOrReplaceNewerRecord(userRoles);
                break;
            case "Response_GetWeaponCategories":
                var weaponCategories = JsonConvert.DeserializeObject<List<WeaponCategory>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.WeaponCategories.InsertOrReplaceNewerRecord(weaponCategories);
                break;
            case "Response_GetWeaponTypes":
                var weaponTypes = JsonConvert.DeserializeObject<List<WeaponTypes>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.WeaponTypes.InsertOrReplaceNewerRecord(weaponTypes);
                break;
            case "Response_GetUserTagTypes":
                var userTagTypes = JsonConvert.DeserializeObject<List<UserTagTypes>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.UserTagTypes.InsertOrReplaceNewerRecord(userTagTypes);
                break;
            case "Response_GetUserTags":
                var userTags = JsonConvert.DeserializeObject<List<UserTags>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.UserTags.InsertOrReplaceNewerRecord(userTags);
                break;
            // The Response_GetWeapon reply writes to the Weapon table, the same table the handout
            // overview case below queries through GetAllForUser.
            case "Response_GetWeapon":
                var weapons = JsonConvert.DeserializeObject<List<Weapons>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.Weapon.InsertOrReplaceNewerRecord(weapons);
                break;
            case "Response_GetWeaponsHandoutHistory":
                // This list form of handout history shares the WeaponsHandoutHistory table with
                // the two single-record handout replies below.
                var weaponsHandoutHistoryRecord = JsonConvert.DeserializeObject<List<WeaponsHandoutHistory>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.WeaponsHandoutHistory.InsertOrReplaceNewerRecord(weaponsHandoutHistoryRecord);
                break;
            case "Response_GetCanteenItems":
                var canteenItems = JsonConvert.DeserializeObject<List<CanteenItems>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.CanteenItems.InsertOrReplaceNewerRecord(canteenItems);
                break;
            case "Response_GetWeaponsHandoutHistoryOverview":
                // Unlike the list cases, this reply holds one object. If deserialization yields
                // null, a new SaveWeaponResponse is used instead.
                var weaponsHandoutRecord = JsonConvert.DeserializeObject<SaveWeaponResponse>(e.DeltaMessage.Envelope.Body.Data) ?? new SaveWeaponResponse();
                // Calls GetAllForUser for the reply's memberId with both flags set to true, before
                // the handout record is stored. Its return value is not used.
                _ = await DataContext.Weapon.GetAllForUser(weaponsHandoutRecord.memberId, true, true);
                // The single record is wrapped in a collection expression so it can go through the
                // same list-based InsertOrReplaceNewerRecord as the other cases.
                _ = await DataContext.WeaponsHandoutHistory.InsertOrReplaceNewerRecord([weaponsHandoutRecord.record]);
                break;
            case "Response_SaveWeaponsHandoutHistory":
                // This is the same single-object shape as the overview case, but nothing is loaded
                // first. Only the record is stored.
                var weaponsHandoutHistoryResponse = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse>(e.DeltaMessage.Envelope.Body.Data) ?? new SaveWeaponHandoutHistoryResponse();
                _ = await DataContext.WeaponsHandoutHistory.InsertOrReplaceNewerRecord([weaponsHandoutHistoryResponse.record]);
                break;
            case "Response_GetIntroduceeRegister":
                // Introducee register entries arrive as a list and are stored in the
                // IntroduceeRegister table.
                var introduceeRegister = JsonConvert.DeserializeObject<List<IntroduceeRegister>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.IntroduceeRegister.InsertOrReplaceNewerRecord(introduceeRegister);
                break;
            case "Response_GetSytarexTypes":
                // The three Sytarex replies (types, cards and results) each deserialize into their
                // own model type and go to their own table.
                var sytarexTypes = JsonConvert.DeserializeObject<List<SytarexTypes>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.SytarexTypes.InsertOrReplaceNewerRecord(sytarexTypes);
                break;
            case "Response_GetSytarexCards":
                var sytarexCards = JsonConvert.DeserializeObject<List<SytarexCards>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.SytarexCards.InsertOrReplaceNewerRecord(sytarexCards);
                break;
            case "Response_GetSytarexResults":
                var sytarexResults = JsonConvert.DeserializeObject<List<SytarexResults>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.SytarexResults.InsertOrReplaceNewerRecord(sytarexResults);
                break;
            case "Response_GetMemberRegistrationSettings":
                // Registration settings are stored as Setting rows in the Settings table.
                var settings = JsonConvert.DeserializeObject<List<Setting>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.Settings.InsertOrReplaceNewerRecord(settings);
                break;
            case "Response_GetMemberRegistrationEmailSettings":
                // The email settings reply deserializes into UserSettings and is written to the
                // UserSettings table, not to Settings as in the case above.
                var emailSettings = JsonConvert.DeserializeObject<List<UserSettings>>(e.DeltaMessage.Envelope.Body.Data) ?? [];
                _ = await DataContext.UserSettings.InsertOrReplaceNewerRecord(emailSettings);
                break;
        }
    }
}
