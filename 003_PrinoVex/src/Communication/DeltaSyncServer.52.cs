/*
 * Answers one data request from a sync client. It first checks that the requesting username maps
 * to a known client, then picks a fetch routine by the request name. The result goes back as a
 * JSON envelope. Each branch awaits one SignalRController query, puts the JSON of the result into
 * the envelope's Data, serializes the whole envelope a second time and passes it to Send under an
 * event name built from the request. Empty or missing results, unknown request names and failures
 * send nothing back; only failures and unmatched usernames leave a log entry beyond the one
 * written for every request.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Communication.Records;
using PrinoVex.Constants;
using PrinoVex.Core.Services;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using System.Drawing.Imaging;
using System.Net.WebSockets;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {

        /// <summary>
        /// Declared async void, so the caller cannot await it or learn when the reply has gone out,
        /// and several calls can run interleaved. An exception escaping this method would be raised
        /// on the synchronization context instead of reaching the caller, which is why the dispatch
        /// below sits inside a try/catch.
        /// </summary>
        private async void RequestDataAsync(ClientServerRequest pClientServerRequest)
        {
            // This is a local envelope created fresh on every call, and at most one case fills it.
            // Interleaved requests therefore never overwrite each other's Data.
            ClientServerRequestResponse? vResponseObject = new ClientServerRequestResponse();
            // Check is set to true once, before any branch runs, so every envelope this method
            // sends carries Check true.
            vResponseObject.Check = true;
            // The username is resolved only to gate the request. The resulting ID is not used
            // anywhere else in the method, and Send is called without it.
            int? vClientID = WebSockets.GetClientID(pClientServerRequest.Username);
            // Written before the client check, so requests from unmatched usernames are logged
            // here too.
            DebugLogService.Log($"RequestDataAsync: {pClientServerRequest.Request}", true);
            if (vClientID != null)
            {
                DateTime vDate = DateTime.Now;
                // The request name is copied outside the try block so that the catch can include
                // it in its log message.
                string vRequest = pClientServerRequest.Request;
                // Only the dispatch is guarded. A failing query or serialization in any case jumps
                // to the catch below, and the request ends without a reply.
                try
                {
                // Case labels are constants from several message classes. C# requires them to be
                // distinct compile-time strings, so two classes sharing a value would stop the
                // build. Matching is ordinal and case-sensitive, so a request that differs only in
                // letter case falls through to default.
                switch (vRequest)
                {
                    
                    case MemberMessage.MemberChangedDate:
                        List<MemberChangedDateResponse> memberChangedDate = await SignalRController.GetMemberChangedDate();
                        // An empty list sends nothing, so a client waiting for the matching
                        // Response_ event gets no message when there are no rows. The same Count >
                        // 0 rule holds in every list case below.
                        if (memberChangedDate.Count > 0)
                        {
                            // Data holds the payload already serialized, and the next line
                            // serializes the envelope again. The payload therefore travels as an
                            // escaped JSON string inside the outer object. For example, a two-item
                            // list becomes a Data value whose text is a two-element JSON array,
                            // and the receiver must deserialize twice to get the objects back.
                            vResponseObject.Data = JsonConvert.SerializeObject(memberChangedDate);
                            // The event name is the request string prefixed with Response_: a
                            // request named Foo is answered on Response_Foo. Replies are tied to
                            // requests by name alone, so two outstanding requests with the same
                            // name cannot be told apart.
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case MemberMessage.GetMember:
                        // The member ID starts as the request's ID field and is replaced only when
                        // Parameters holds an ID entry that parses as an int. For example, ID 5
                        // with Parameters {"ID": "12"} fetches member 12, while {"ID": "abc"}, a
                        // missing key or null Parameters keeps 5.
                        int pMemberID = pClientServerRequest.ID;
                        // Parameters is optional, so it is null-checked before ContainsKey is
                        // called on it.
                        if (pClientServerRequest.Parameters != null)
                        {
                            if (pClientServerRequest.Parameters.ContainsKey("ID"))
                            {
                                // TryParse returns false for non-numeric text and for values
                                // outside the int range, such as "99999999999". In those cases the
                                // fallback ID from the request is kept without any log entry.
                                if (int.TryParse(pClientServerRequest.Parameters["ID"], out int vMemberID))
                                {
                                    pMemberID = vMemberID;
                                }
                            }
                        }
                        ShooterDataModel? vShooterDataModel = await SignalRController.GetMember(pMemberID);
                        // A member that is not found yields no reply, the same as an empty list in
                        // the other cases.
                        if (vShooterDataModel != null)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(vShooterDataModel);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case AttendanceMessage.AttandanceChangedDate:
                        List<Attendance> attendances = await SignalRController.GetAttendances();
                        if (attendances.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(attendances);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case CaliberMessage.CaliberChangedDate:
                        List<Caliber> calibers = await SignalRController.GetCalibers();
                        if (calibers.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(calibers);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case CaliberMessage.CaliberTypesChangedDate:
                        List<CaliberTypes> caliberTypes = await SignalRController.GetCaliberTypes();
                        if (caliberTypes.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(caliberTypes);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case AmmunitionMessage.AmmunitionCategoriesChangedDate:
                        List<AmmunitionCategories> ammunitionCategories = await SignalRController.GetAmmunitionCategories();
                        if (ammunitionCategories.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(ammunitionCategories);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case AmmunitionMessage.AmmunitionChangedDate:
                        List<Ammunition> ammunition = await SignalRController.GetAmmunition();
                        if (ammunition.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(ammunition);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    // This and the other list cases take no argument from the request. Every
                    // client sending the same request name runs the same query and receives the
                    // same list.
                    case FinanceMessage.WalletTransactionHistoryChangedDate:
                        List<WalletTransactionHistory> walletTransactionHistory = await SignalRController.GetWalletTransactionHistory();
                        if (walletTransactionHistory.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(walletTransactionHistory);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case FinanceMessage.SalesDataHistoryChangedDate:
                        List<SalesDataHistory> salesDataHistory = await SignalRController.GetSalesDataHistory();
                        if (salesDataHistory.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(salesDataHistory);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case FinanceMessage.AttendanceHistoryChangedDate:
                        List<AttendanceHistory> attendanceHistory = await SignalRController.GetAttendanceHistory();
                        if (attendanceHistory.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(attendanceHistory);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    // Unlike the list cases, the result here is a plain int, and zero is handled
                    // like an empty list. With no members the request gets no reply at all, not a
                    // count of 0.
                    case MemberMessage.MemberCount:
                        int vMemberCount = await SignalRController.GetMemberCount();
                        if (vMemberCount > 0)
                        {
                            // Serializing an int yields its digits, so 42 becomes "42". After the
                            // envelope is serialized, that text sits as a string value in Data.
                            vResponseObject.Data = JsonConvert.SerializeObject(vMemberCount);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case AttendanceMessage.AttendanceStatusType:
                        List<AttendanceStatusType> attendanceStatusType = await SignalRController.GetAttendanceStatusType();
                        if (attendanceStatusType.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(attendanceStatusType);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case ShootingOrderMessage.MemberCategories:
                        List<MemberCategories> memberCategories = await SignalRController.GetMemberCategories();
                        if (memberCategories.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(memberCategories);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case ShootingOrderMessage.Targets:
                        List<Target> targets = await SignalRController.GetTargets();
                        if (targets.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(targets);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case UserTagMessage.UserRoles:
                        List<UserRoles> userRoles = await SignalRController.GetUserRoles();
                        if (userRoles.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(userRoles);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case UserTagMessage.UserTagTypes:
                        List<UserTagTypes> userTagTypes = await SignalRController.GetUserTagTypes();
                        if (userTagTypes.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(userTagTypes);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case UserTagMessage.UserTags:
                        List<UserTags> userTags = await SignalRController.GetUserTags();
                        if (userTags.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(userTags);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case WeaponMessage.WeaponCategory:
                        List<WeaponCategory> weaponCategory = await SignalRController.GetWeaponCategory();
                        if (weaponCategory.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(weaponCategory);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case WeaponMessage.WeaponTypes:
                        List<WeaponTypes> weaponTypes = await SignalRController.GetWeaponTypes();
                        if (weaponTypes.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(weaponTypes);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case WeaponMessage.Weapons:
                        List<Weapons> weapons = await SignalRController.GetWeapons();
                        if (weapons.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(weapons);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case WeaponMessage.WeaponsHandoutHistory:
                        List<WeaponsHandoutHistory> weaponsHandoutHistory = await SignalRController.GetWeaponsHandoutHistory();
                        if (weaponsHandoutHistory.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(weaponsHandoutHistory);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case CanteenMessage.CanteenItems:
                        List<CanteenItems> canteenItems = await SignalRController.GetCanteenItems();
                        if (canteenItems.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(canteenItems);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case SytarexMessage.SytarexTypes:
                        List<SytarexTypes> sytarexTypes = await SignalRController.GetSytarexTypes();
                        if (sytarexTypes.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(sytarexTypes);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case SytarexMessage.SytarexCards:
                        List<SytarexCards> sytarexCards = await SignalRController.GetSytarexCards();
                        if (sytarexCards.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(sytarexCards);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case SytarexMessage.SytarexResults:
                        List<SytarexResults> sytarexResults = await SignalRController.GetSytarexResults();
                        if (sytarexResults.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(sytarexResults);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case IntroductionMessage.IntroduceeRegister:
                        List<IntroduceeRegister> introduceeRegister = await SignalRController.GetIntroduceeRegister();
                        if (introduceeRegister.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(introduceeRegister);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case SettingMessage.Setting:
                        List<Setting> settings = await SignalRController.GetSettings();
                        if (settings.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(settings);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    case SettingMessage.UserSetting:
                        // This is the only list case that passes the request's ID to its query.
                        // Unlike GetMember, it reads the ID field directly and ignores any ID
                        // entry in Parameters. The element type allows nulls, and a list holding
                        // only null entries still counts as non-empty; it is sent with null items
                        // in its JSON.
                        List<UserSettings?> vUserSettings = await SignalRController.GetUserSettings(pClientServerRequest.ID);
                        if (vUserSettings.Count > 0)
                        {
                            vResponseObject.Data = JsonConvert.SerializeObject(vUserSettings);
                            Send(JsonConvert.SerializeObject(vResponseObject), $"Response_{pClientServerRequest.Request}");
                        }
                        break;
                    // Unrecognised request names end here without a reply and without any log
                    // beyond the entry written at the top.
                    default:
                        break;
                }
                }
                catch (Exception ex)
                {
                    // Only the request name and the exception message are logged; the stack trace
                    // is not. No error reply is sent, so the client sees the same silence as for
                    // an empty result.
                    DebugLogService.Log($"RequestDataAsync {vRequest}: {ex.Message}");
                }
            }
            else
            {
                // This log is written only when LogCommunicationEvent is set, whereas the
                // per-request log at the top is always written. Either way, an unmatched username
                // receives no reply.
                if (LogCommunicationEvent)
                    DebugLogService.Log("Geen geldige Client ID");
            }
        }

    }

}
