/*
 * Answers client sync requests by reading data from the database or settings service and sending
 * it back as a serialized reply. ProcessRequest picks a handler by the request's name string. Each
 * handler fills the reply's Data with a JSON string of the query result, or stores member data
 * sent by the client. Any exception raised while handling becomes the reply's Error text, so one
 * reply goes out for every request that reaches this method. The reply is tagged with the request
 * name and client guid so the caller can match it to its request.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Services;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// Handles one request from start to finish: resolve services, run the named query,
        /// serialize the result into the reply, and send it, whether the handler succeeded or
        /// failed.
        /// </summary>
        private async Task ProcessRequest(ClientServerRequest request)
        {
            // The reply is built before the try block so that a failed request still returns a
            // reply carrying the prefixed request name and the caller's ClientGuid.
            ClientServerRequestResponse response = new ClientServerRequestResponse() { Request = $"Response_{request.Request}", ClientGuid = request.ClientGuid };
            try
            {
                // Services are fetched from the provider on every call and inside the try, so a
                // failure here is reported in the reply's Error instead of escaping the method.
                ISettingsService settingsService = SYTAREX.ServiceProvider.GetService<ISettingsService>();
                IDataAccess databaseAccess = SYTAREX.ServiceProvider.GetService<IDataAccess>();

                // Matching is an exact, case-sensitive string comparison; any name not listed
                // falls through to the default branch and is answered with an error.
                switch (request.Request)
                {
                    case "GetMembersChanged":
                        // Every member row is loaded here, but only its guid and changed date go
                        // into the reply, so the client can compare dates and then fetch changed
                        // members one at a time with GetMember.
                        List<ShooterDataModel> membersChangedResult = await databaseAccess.ShootersGetAsync();
                        List<MemberChangedDateResponse> membersChangedDateResponse = membersChangedResult.Select(x => new MemberChangedDateResponse()
                        {
                            Guid = x.MemberGuid,
                            ChangedDate = x.ChangedDate
                        }).ToList();

                        response.Data = JsonConvert.SerializeObject(membersChangedDateResponse);
                        break;
                    case "GetMember":
                        // The guid is taken from DataObject through ToString; a missing DataObject
                        // throws, and the message becomes the reply's Error.
                        string guid = request.DataObject?.ToString() ?? throw new Exception("No guid provided");
                        // A lookup that returns null is turned into a "Member not found" error
                        // rather than a reply whose Data is JSON null.
                        ShooterDataModel memberResult = await databaseAccess.ShootersGetAsync(guid) ?? throw new Exception("Member not found");
                        response.Data = JsonConvert.SerializeObject(memberResult);
                        break;
                    case "GetMemberDetails":
                        string memberGuid = request.DataObject?.ToString() ?? throw new Exception("No guid provided");

                        // The seven queries run one after another, each awaited before the next
                        // starts, so a failure in any of them stops the branch and no partial
                        // details are sent.
                        List<WalletTransactionHistory> walletTransactionHistories = await databaseAccess.WalletTransactionHistoryGetByShooterGuidAsync(memberGuid);
                        List<SalesDataHistory> salesHistory = await databaseAccess.SalesHistoryGetFromShooterGuidAsync(memberGuid);
                        List<AttendanceHistory> attendanceHistory = await databaseAccess.AttendanceHistoryGetByShooterGuidAsync(memberGuid);
                        List<Attendance> attendances = await databaseAccess.AttendanceGetByShooterGuidAsync(memberGuid);
                        List<SytarexResults> sytarexResults = await databaseAccess.GetSytarexResultsByShooterAsync(memberGuid);
                        List<WeaponsHandoutHistory> weaponHandouts = await databaseAccess.GetWeaponHandoutsByShooterAsync(memberGuid);
                        List<int> listEntryResults = await databaseAccess.GetListEntryResultsByShooterAsync(memberGuid);

                        // Extractie van tag BV004 > alle aantallen introduces daarvan ophalen
                        List<IntroduceeRegister> Introducees = new List<IntroduceeRegister>();
                        // Stays 0 unless a tag of type 4 is found, which keeps the introducee
                        // query from running for members without it.
                        int tagNumbers = 0;
                        List<UserTags?> UserTag = await databaseAccess.UserTagsGetByShooterGuidAsync(memberGuid);
                        // Null entries in the tag list are skipped, and a null list gives a null
                        // tag through the conditional access, so both cases leave tagNumbers at 0.
                        UserTags? bv004Tag = UserTag?.FirstOrDefault(t => t != null && t.UserTagType == 4);
                        if (bv004Tag != null) // UserTag 4 is BV004
                        {
                            tagNumbers = bv004Tag.TagNumbers;
                        }
                        // Example: a type-4 tag with TagNumbers 3 loads the introducee register
                        // for this guid; TagNumbers 0, a negative value or no such tag leaves
                        // Introducees as an empty list.
                        if (tagNumbers > 0)
                        {
                            Introducees = await databaseAccess.IntroduceeRegisterGetFromGuidAsync(memberGuid);
                        }

                        // Voeg alle results samen
                        List<object> memberDetailsObject = new List<object>
                        {
                            walletTransactionHistories,
                            salesHistory,
                            attendanceHistory,
                            attendances,
                            (sytarexResults ?? new List<SytarexResults>()).Cast<object>().ToList(),
                            (weaponHandouts ?? new List<WeaponsHandoutHistory>()).Cast<object>().ToList(),
                            (listEntryResults ?? new List<int>()).Cast<object>().ToList(),
                            Introducees
                        };

                        // Serializes to a JSON array of eight arrays whose position is their
                        // meaning: wallet, sales, attendance history, attendance, results,
                        // handouts, list-entry values, introducees. The client must read them by
                        // index, so adding or reordering entries changes the contract. The last
                        // four are never null; the first four would serialize as JSON null if
                        // their query returned null.
                        response.Data = JsonConvert.SerializeObject(memberDetailsObject);
                        break;
                    case "GetCalibers":
                        // This and the following lookup branches take no argument and return the
                        // whole table as a JSON array.
                        List<Caliber> calibers = await databaseAccess.CaliberGetAsync();
                        response.Data = JsonConvert.SerializeObject(calibers);
                        break;
                    case "GetCaliberTypes":
                        List<CaliberTypes> calibersTypes = await databaseAccess.CaliberTypesGetAsync();
                        response.Data = JsonConvert.SerializeObject(calibersTypes);
                        break;
                    case "GetAmmunitionCategories":
                        List<AmmunitionCategories> ammoCategories = await databaseAccess.AmmunitionCategoriesGetAsync();
                        response.Data = JsonConvert.SerializeObject(ammoCategories);
                        break;
                    case "GetAmmunition":
                        List<Ammunition> ammunition = await databaseAccess.AmmunitionGetAllAsync();
                        response.Data = JsonConvert.SerializeObject(ammunition);
                        break;
                    case "GetWalletTransactionHistory":
                        // Returns the transaction history of all members, unlike GetMemberDetails,
                        // which filters by one guid.
                        List<WalletTransactionHistory> walletHistory = await databaseAccess.WalletTransactionHistoryGetAllAsync();
                        response.Data = JsonConvert.SerializeObject(walletHistory);
                        break;
                    case "GetSalesDataHistory":
                        List<SalesDataHistory> salesDataHistory = await databaseAccess.SalesHistoryGetAllAsync();
                        response.Data = JsonConvert.SerializeObject(salesDataHistory);
                        break;
                    case "GetAttendanceHistory":
                        List<AttendanceHistory> attendanceHistoryData = await databaseAccess.AttendanceHistoryGetAllAsync();
                        response.Data = JsonConvert.SerializeObject(attendanceHistoryData);
                        break;
                    case "GetIntroduceeRegister":
                        List<IntroduceeRegister> introduceeRegisters = await databaseAccess.IntroduceeRegisterGetAllAsync();
                        response.Data = JsonConvert.SerializeObject(introduceeRegisters);
                        break;
                    case "GetMemberCategories":
                        List<MemberCategories> memberCategories = await databaseAccess.MemberCategoriesGetAsync();
                        response.Data = JsonConvert.SerializeObject(memberCategories);
                        break;
                    case "GetMemberAttendance":
                        List<Attendance> attendance = await databaseAccess.AttendanceGetAllAsync();
                        response.Data = JsonConvert.SerializeObject(attendance);
                        break;
                    case "GetWeaponsHandoutHistory":
                        List<WeaponsHandoutHistory> weaponsHandoutHistory = await databaseAccess.WeaponHandoutGetAllAsync();
                        response.Data = JsonConvert.SerializeObject(weaponsHandoutHistory);
                        break;
                    case "GetTargets":
                        List<Target> targets = await databaseAccess.TargetGetAllAsync();
                        response.Data = JsonConvert.SerializeObject(targets);
                        break;
                    case "GetUserTags":
                        // The same per-member tag query used for the introducee check; null
                        // entries in the list are serialized as JSON null.
                        string userTagsGuid = request.DataObject?.ToString() ?? throw new Exception("No guid provided");
                        List<UserTags?> userTags = await databaseAccess.UserTagsGetByShooterGuidAsync(userTagsGuid);
                        response.Data = JsonConvert.SerializeObject(userTags);
                        break;
                    case "GetUserTagTypes":
                        List<UserTagTypes> userTagTypes = await databaseAccess.UserTagTypesGetAllAsync();
                        response.Data = JsonConvert.SerializeObject(userTagTypes);
                        break;
                    case "GetUserRoles":
                        List<UserRoles> userRoles = await databaseAccess.UserRolesGetAllAsync();
                        response.Data = JsonConvert.SerializeObject(userRoles);
                        break;
                    case "GetWeapons":
                        List<Weapons> weapons = await databaseAccess.WeaponGetAsync();
                        response.Data = JsonConvert.SerializeObject(weapons);
                        break;
                    case "GetWeaponTypes":
                        List<WeaponTypes> weaponTypes = await databaseAccess.WeaponGetTypesAsync();
                        response.Data = JsonConvert.SerializeObject(weaponTypes);
                        break;
                    case "GetWeaponCategories":
                        List<WeaponCategory> weaponCategories = await databaseAccess.WeaponCategoryGetAsync();
                        response.Data = JsonConvert.SerializeObject(weaponCategories);
                        break;
                    case "GetSytarexResults":
                        List<SytarexResults> sytarexResultsList = await databaseAccess.GetSytarexResultsAsync();
                        response.Data = JsonConvert.SerializeObject(sytarexResultsList);
                        break;
                    case "GetSytarexTypes":
                        List<SytarexTypes> sytarexTypes = await databaseAccess.GetSytarexTypesAsync();
                        response.Data = JsonConvert.SerializeObject(sytarexTypes);
                        break;
                    case "GetSytarexCards":
                        List<SytarexCards> sytarexCards = await databaseAccess.GetSytarexCardsAsync();
                        response.Data = JsonConvert.SerializeObject(sytarexCards);
                        break;
                    case "GetCanteenItems":
                        List<CanteenItems> canteenItems = await databaseAccess.GetCanteenItemsAsync();
                        response.Data = JsonConvert.SerializeObject(canteenItems);
                        break;
                    case "GetSettings":
                        // Settings come from the settings service, not from the data access layer
                        // used by the other branches.
                        List<Setting> settings = await settingsService.GetSettings();

                        response.Data = JsonConvert.SerializeObject(settings);
                        break;
                    case "GetUserSettings":
                        // The guid here identifies a user whose settings are returned; as in the
                        // other guid cases, a missing DataObject becomes an error reply.
                        string userGuid = request.DataObject?.ToString() ?? throw new Exception("No guid provided");
                        List<UserSettings> userSettings = await databaseAccess.UserSettingsGetAllByUserAsync(userGuid);
                        response.Data = JsonConvert.SerializeObject(userSettings);
                        break;
                    case "SetMemberChanged":
                        // DataObject is expected to hold a JSON text of a member; a body that
                        // deserializes to null is reported as an error before any write is
                        // attempted.
                        ShooterDataModel memberData = JsonConvert.DeserializeObject<ShooterDataModel>(request.DataObject.ToString()) ?? throw new Exception("No member data provided");
                        // Inserts or updates the member; Data is left unset, so a successful reply
                        // carries neither data nor an error.
                        await databaseAccess.ShootersUpsert(memberData);
                        break;
                    default:
                        // Unknown request names produce an error reply instead of being ignored,
                        // so the client always gets an answer.
                        throw new Exception("Request unknown");
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept; Data is always assigned as the last step of a branch,
                // so an error reply carries no data.
                response.Error = ex.Message;
            }
            // Runs after both success and failure; the second argument repeats the reply's request
            // name. Exceptions thrown by Send itself are outside the try and are not turned into
            // an error reply.
            Send(JsonConvert.SerializeObject(response),$"Response_{request.Request}");
        }
    }
}
