/*
 * Answers requests that clients send to the live sync server and applies the records they push.
 * Process compares the request name with the string names of ClientServerRequestTypes and handles
 * the first match. Most read requests take the client's table versions from request.Data, pass
 * them to a DatabaseManager getter and send the result back as JSON in a response tagged with the
 * communications password. Save and SaveReturn collect conflicting items, asking the same client
 * for more table versions while they do so. They then filter the items, stamp change dates, store
 * them and return a JSON summary with a failure count. A null from Process means nothing matched.
 */
using CommunityToolkit.Mvvm.Input;

using PrinoVex.Communication.Models;
using PrinoVex.Controls;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Enumerations;
using PrinoVex.Extensions;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Popups;
using PrinoVex.Resources.Languages;

using Newtonsoft.Json;

using SQLite;

using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        /// <summary>
        /// Dispatches on request.Request with a chain of independent if blocks, each ending in a
        /// return, so only the first block whose name matches does any work. Every block except
        /// GetOodiCaption also requires App.Engine.IsHubProcessor; on a non-hub engine those blocks
        /// are skipped and control falls through to the final null. The response RequestID is
        /// always "Response_" plus the request name, so a GetTargets request is answered with
        /// RequestID "Response_GetTargets".
        /// </summary>
        private ClientServerRequestResponse? Process(TcpListenerConnection connection, ClientServerRequest request, string ipAddress, IPAddress? clientCommunicationIP, bool isPermittedIPAddress, bool isHubClientRequest = false)
        {
            // Needs no request data, because it reports which communication table versions the hub
            // database currently uses.
            if (request.Request == ClientServerRequestTypes.GetUsedCommunicationTableVersions.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    // Requests whose RequestID starts with "EndLiveSyncSession" are served but not
                    // logged, which keeps the log quiet during session teardown; every hub block
                    // below repeats this check.
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Used_Communication_Table_Versions);

                    // The version list is serialized straight into Data, so the client gets the
                    // same shape that GetUsedCommunicationTableVersions returns.
                    var usedVersions = App.Engine.DatabaseManager.GetUsedCommunicationTableVersions();
                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = usedVersions.ToJson() };
                }
            }

            // Same flow as the block above, but it reports the allowed versions rather than the
            // used ones.
            if (request.Request == ClientServerRequestTypes.GetAllowedCommunicationTableVersions.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Allowed_Communication_Table_Versions);

                    // Comes from a different DatabaseManager call than the used versions, so the
                    // two lists are produced separately and can differ.
                    var allowedVersions = App.Engine.DatabaseManager.GetAllowedCommunicationTableVersions();
                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = allowedVersions.ToJson() };
                }
            }

            // Bundles table versions with application and database version numbers, so a client
            // can compare everything in one round trip.
            if (request.Request == ClientServerRequestTypes.GetAllVersionInformation.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    // Any hub that receives this request clears its Rebooting flag, before logging
                    // and before the data is built; it is the only request in this method that
                    // changes engine state.
                    App.Engine.Rebooting = false;

                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_All_Version_Information);

                    // TableVersion entries come from the same call as
                    // GetUsedCommunicationTableVersions, so both requests report identical table
                    // versions.
                    var data = new TableVersionResponse();
                    data.TableVersions = App.Engine.DatabaseManager.GetUsedCommunicationTableVersions();
                    data.ApplicationVersion = App.Engine.Model.ApplicationVersionNumber;
                    data.DatabaseVersion = App.Engine.Model.DatabaseVersionNumber;

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = data.ToJson() };
                }
            }

            // From here on most blocks share one pattern: request.Data holds a JSON
            // List<TableVersion> sent by the client, the list goes to the matching DatabaseManager
            // getter, and that getter's result goes back as JSON in Data.
            if (request.Request == ClientServerRequestTypes.GetIntroduceeRegisters.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Introducee_Registries);

                    // The deserialized versions are passed on unchanged; this method does no
                    // selection itself, because the getter decides which rows match.
                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var introduceeRegisters = App.Engine.DatabaseManager.GetIntroduceeRegisters(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = introduceeRegisters };
                }
            }

            // Ammunition rows follow the shared pattern; the getter's output is serialized before
            // the response is built, so Data is already a JSON string.
            if (request.Request == ClientServerRequestTypes.GetAmmunitions.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Ammunitions);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var ammunitions = App.Engine.DatabaseManager.GetAmmunitions(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = ammunitions };
                }
            }

            // Ammunition categories are served through their own getter and log resource, in the
            // same way as the ammunition rows.
            if (request.Request == ClientServerRequestTypes.GetAmmunitionCategories.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Ammunition_Categories);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var ammunitionCategories = App.Engine.DatabaseManager.GetAmmunitionCategories(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = ammunitionCategories };
                }
            }

            // Targets follow the shared version-list pattern unchanged.
            if (request.Request == ClientServerRequestTypes.GetTargets.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Targets);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var targets = App.Engine.DatabaseManager.GetTargets(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = targets };
                }
            }

            // Calibers follow the shared pattern; caliber types are a separate request just below.
            if (request.Request == ClientServerRequestTypes.GetCalibers.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Calibers);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var calibers = App.Engine.DatabaseManager.GetCalibers(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = calibers };
                }
            }

            // Caliber types use the Sync_Get_Calibertypes log resource and otherwise match the
            // shared pattern.
            if (request.Request == ClientServerRequestTypes.GetCaliberTypes.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Calibertypes);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var caliberTypes = App.Engine.DatabaseManager.GetCaliberTypes(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = caliberTypes };
                }
            }

            // Member categories follow the shared pattern.
            if (request.Request == ClientServerRequestTypes.GetMemberCategories.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_MemberCategories);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var memberCategories = App.Engine.DatabaseManager.GetMemberCategories(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = memberCategories };
                }
            }

            // Weapon categories and weapon types (next block) are separate requests, each with its
            // own getter and log line.
            if (request.Request == ClientServerRequestTypes.GetWeaponCategories.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Weapon_Categories);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var weaponCategories = App.Engine.DatabaseManager.GetWeaponCategories(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = weaponCategories };
                }
            }

            if (request.Request == ClientServerRequestTypes.GetWeaponTypes.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Weapontypes);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var weaponTypes = App.Engine.DatabaseManager.GetWeaponTypes(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = weaponTypes };
                }
            }

            // Canteen items follow the shared pattern.
            if (request.Request == ClientServerRequestTypes.GetCanteenItems.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Canteen_Items);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var canteenItems = App.Engine.DatabaseManager.GetCanteenItems(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = canteenItems };
                }
            }

            // GetCost returns whatever collection DatabaseManager.GetCost builds for the versions,
            // serialized as costList.
            if (request.Request == ClientServerRequestTypes.GetCost.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Cost);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var costList = App.Engine.DatabaseManager.GetCost(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = costList };
                }
            }

            // User roles follow the shared pattern.
            if (request.Request == ClientServerRequestTypes.GetUserRoles.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_UserRoles);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var userRoles = App.Engine.DatabaseManager.GetUserRoles(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = userRoles };
                }
            }

            // Differs from the shared pattern: the client's communication IP goes to
            // GetShooterDataModels along with the versions, so the result can depend on which
            // client asked. A null IP is passed through as is.
            if (request.Request == ClientServerRequestTypes.GetShootersData.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Shooters_Data);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var shooters = App.Engine.DatabaseManager.GetShooterDataModels(versions, clientCommunicationIP);
                    var response = shooters.ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = response };
                }
            }

            // The versions are always deserialized, but they are used only when live sync is not
            // active.
            if (request.Request == ClientServerRequestTypes.GetAttendance.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Attendances);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var attendances = new List<Attendance>();
                    // While live sync is active the client gets the currently active attendance,
                    // whatever versions it sent; otherwise it gets the version-based attendance
                    // list. The list is filled with AddRange, so either source ends up in the same
                    // List<Attendance> shape.
                    if (App.Engine.LiveSyncActive)
                    {
                        attendances.AddRange(App.Engine.DatabaseManager.GetActiveAttendance());
                    }
                    else
                    {
                        attendances.AddRange(App.Engine.DatabaseManager.GetAttendances(versions));
                    }

                    var response = attendances.ToJson();
                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = response };
                }
            }

            // Attendance status types follow the shared pattern.
            if (request.Request == ClientServerRequestTypes.GetAttendanceStatusTypes.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_AttendanceStatustypes);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var statustypes = App.Engine.DatabaseManager.GetAttendanceStatusTypes(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = statustypes };
                }
            }

            // Attendance histories follow the shared pattern, using GetAttendanceHistories.
            if (request.Request == ClientServerRequestTypes.GetAttendanceHistory.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Attendance_Histories);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var attendanceHistories = App.Engine.DatabaseManager.GetAttendanceHistories(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = attendanceHistories };
                }
            }

            // Sales history is served from GetSalesDataHistoryList; only the request name and the
            // getter name differ.
            if (request.Request == ClientServerRequestTypes.GetSalesHistory.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Sales_Histories);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var salesDataHistoryList = App.Engine.DatabaseManager.GetSalesDataHistoryList(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = salesDataHistoryList };
                }
            }

            // Wallet transaction histories; the plain wallet transactions are a separate request
            // further down.
            if (request.Request == ClientServerRequestTypes.GetWalletTransactionHistory.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Wallet_Transaction_Histories);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var walletTransactionHistories = App.Engine.DatabaseManager.GetWalletTransactionHistories(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = walletTransactionHistories };
                }
            }

            // Weapon permits; the link table between permits and weapon types is the next request.
            if (request.Request == ClientServerRequestTypes.GetWeaponPermits.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_WeaponPermits);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var weaponPermits = App.Engine.DatabaseManager.GetWeaponPermits(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = weaponPermits };
                }
            }

            // Weapon permit weapon types follow the shared pattern.
            if (request.Request == ClientServerRequestTypes.GetWeaponPermitWeaponTypes.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_WeaponPermitWeaponTypes);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var weaponPermitWeaponTypes = App.Engine.DatabaseManager.GetWeaponPermitWeaponTypes(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = weaponPermitWeaponTypes };
                }
            }

            // Weapons follow the shared pattern.
            if (request.Request == ClientServerRequestTypes.GetWeapons.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Weapons);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var weapons = App.Engine.DatabaseManager.GetWeapons(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = weapons };
                }
            }

            // Wallet transactions follow the shared pattern, separate from the history request
            // above.
            if (request.Request == ClientServerRequestTypes.GetWalletTransactions.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Wallet_Transactions);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var walletTransactions = App.Engine.DatabaseManager.GetWalletTransactions(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = walletTransactions };
                }
            }

            // Magazines; the ammunition assigned to magazines is served by the next block.
            if (request.Request == ClientServerRequestTypes.GetMagazines.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Magazines);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var magazines = App.Engine.DatabaseManager.GetMagazines(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = magazines };
                }
            }

            // Magazine ammunitions follow the shared pattern.
            if (request.Request == ClientServerRequestTypes.GetMagazineAmmunitions.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Magazine_Ammunitions);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var magazineAmmunitions = App.Engine.DatabaseManager.GetMagazineAmmunitions(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = magazineAmmunitions };
                }
            }

            // Weapon handout histories plus their ammunition and magazines (next two blocks) are
            // three separate requests, each with its own getter.
            if (request.Request == ClientServerRequestTypes.GetWeaponHandoutHistories.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Weapon_Handout_Histories);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var weaponHandoutHistories = App.Engine.DatabaseManager.GetWeaponHandoutHistories(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = weaponHandoutHistories };
                }
            }

            if (request.Request == ClientServerRequestTypes.GetWeaponHandoutAmmunition.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Weapon_Handout_Ammunition);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var weaponHandoutAmmunitions = App.Engine.DatabaseManager.GetWeaponHandoutAmmunitions(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = weaponHandoutAmmunitions };
                }
            }

            if (request.Request == ClientServerRequestTypes.GetWeaponHandoutMagazines.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Weapon_Handout_Magazines);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var weaponHandoutMagazines = App.Engine.DatabaseManager.GetWeaponHandoutMagazines(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = weaponHandoutMagazines };
                }
            }

            // Membership information is served from GetMembershipInformationList in the shared
            // pattern.
            if (request.Request == ClientServerRequestTypes.GetMembershipInformation.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Membership_Information);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var membershipInformationList = App.Engine.DatabaseManager.GetMembershipInformationList(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = membershipInformationList };
                }
            }

            // Bank statements follow the shared pattern.
            if (request.Request == ClientServerRequestTypes.GetBankStatements.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_BankStatements);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var bankStatements = App.Engine.DatabaseManager.GetBankStatements(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = bankStatements };
                }
            }

            // Sytarex types, results and cards are three separate requests that all follow the
            // shared pattern.
            if (request.Request == ClientServerRequestTypes.GetSytarexTypes.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_SytarexTypes);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var sytarexTypes = App.Engine.DatabaseManager.GetSytarexTypes(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = sytarexTypes };
                }
            }

            if (request.Request == ClientServerRequestTypes.GetSytarexResults.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_SytarexResults);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var sytarexResults = App.Engine.DatabaseManager.GetSytarexResults(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = sytarexResults };
                }
            }

            if (request.Request == ClientServerRequestTypes.GetSytarexCards.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_SytarexCards);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var sytarexCards = App.Engine.DatabaseManager.GetSytarexCards(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = sytarexCards };
                }
            }

            // User tag types; the tags themselves are the next request.
            if (request.Request == ClientServerRequestTypes.GetUserTagTypes.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_UserTagTypes);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var userTagTypes = App.Engine.DatabaseManager.GetUserTagTypes(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = userTagTypes };
                }
            }

            if (request.Request == ClientServerRequestTypes.GetUserTags.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_UserTags);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var userTags = App.Engine.DatabaseManager.GetUserTags(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = userTags };
                }
            }

            // General settings follow the shared pattern; per-user settings are handled by
            // GetUserSettings below.
            if (request.Request == ClientServerRequestTypes.GetSettings.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_Settings);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var settings = App.Engine.DatabaseManager.GetSettings(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = settings };
                }
            }

            // User settings follow the shared pattern.
            if (request.Request == ClientServerRequestTypes.GetUserSettings.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_UserSettings);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var userSettings = App.Engine.DatabaseManager.GetUserSettings(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = userSettings };
                }
            }

            // Draw barrel cases are logged with the Sync_Get_OOIICards resource text, so log lines
            // for this request show that text rather than the request name.
            if (request.Request == ClientServerRequestTypes.GetDrawBarrelCases.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_OOIICards);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var drawBarrelCases = App.Engine.DatabaseManager.GetDrawBarrelCases(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = drawBarrelCases };
                }
            }

            // Draw barrel results are logged with the Sync_Get_OOIIResults resource text.
            if (request.Request == ClientServerRequestTypes.GetDrawBarrelResults.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_OOIIResults);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var drawBarrelResults = App.Engine.DatabaseManager.GetDrawBarrelResults(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = drawBarrelResults };
                }
            }

            // Permit categories are the last table read in the shared pattern.
            if (request.Request == ClientServerRequestTypes.GetPermitCategories.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_PermitCategories);

                    var versions = request.Data.FromJson<List<TableVersion>>();
                    var permitCategories = App.Engine.DatabaseManager.GetPermitCategories(versions).ToJson();

                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = permitCategories };
                }
            }

            // The log line carries the length of the raw request data. Save returns a JSON summary
            // string that becomes this response's Data, so the client receives JSON nested inside
            // the response's JSON.
            if (request.Request == ClientServerRequestTypes.Save.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Save_Record, request.Data.Length);

                    // The call goes through App.Engine.LiveSyncServer rather than this instance.
                    // The client IP is turned into a string first so that Save can pass it on to
                    // the broadcast.
                    var response = App.Engine.LiveSyncServer.Save(request.Data, connection, ipAddress, isHubClientRequest, IpAddressToString(clientCommunicationIP));
                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = response };
                }
            }

            // Same as Save, but the work is done by SaveReturn, which asks the client for versions
            // with GetTableVersionsReturn and builds its summary differently.
            if (request.Request == ClientServerRequestTypes.SaveReturn.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Save_Record, request.Data.Length);

                    var response = App.Engine.LiveSyncServer.SaveReturn(request.Data, connection, ipAddress, isHubClientRequest, IpAddressToString(clientCommunicationIP));
                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = response };
                }
            }

            // A chargeback result that carries an ErrorDescription is logged as an error, but it
            // is still returned as a normal response, so the client must check that field itself.
            if (request.Request == ClientServerRequestTypes.GetOutstandingPosChargebacks.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_OutstandingPosChargebacks);

                    try
                    {
                        // A new helper is created for each request, so no helper state survives
                        // between requests; request.Data is passed to it as raw text.
                        var posChargebackControlHelper = new PosChargebackControlHelper();
                        var outstandingPosChargebacks = posChargebackControlHelper.GetOutstandingPosChargebacksForTablet(request.Data);
                        var response = outstandingPosChargebacks.ToJson();

                        if (!string.IsNullOrEmpty(outstandingPosChargebacks.ErrorDescription))
                            Utilities.LogMessage(ipAddress, true, Strings.Sync_Get_OutstandingPosChargebacks_Error, outstandingPosChargebacks.ErrorDescription);

                        return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = response };
                    }
                    catch (Exception ex)
                    {
                        // Any exception becomes an UnknownError response with empty Data. Only the
                        // exception message is logged, not the request data.
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Cannot_Get_Chargeback_Information_Error, ex.Message);
                        return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { ErrorNumber = (int)ClientServerResponseErrors.UnknownError, ErrorDescription = Strings.Sync_Cannot_Get_Chargeback_Information_Error, RequestID = "Response_" + request.Request, Data = string.Empty };
                    }
                }
            }

            // Deserializes a BankAccountTransferRequest from request.Data and runs the
            // host-to-host transfer through BankAccountTransferHelper.
            if (request.Request == ClientServerRequestTypes.CreateAndPlacePosNotification.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Get_ProcessSepaDirectDebitAnswer);

                    try
                    {
                        var bankAccountTransferHelper = new BankAccountTransferHelper();
                        var bankAccountTransferRequest = JsonConvert.DeserializeObject<BankAccountTransferRequest>(request.Data);
                        // .Result blocks this thread until the async transfer completes, so the
                        // request is answered only after the bank call has finished. A failure
                        // inside the task is rethrown wrapped in an AggregateException and is
                        // caught below.
                        var createAndPlacePosNotificationResponse = bankAccountTransferHelper.ProcessHost2HostAsync(bankAccountTransferRequest).Result;
                        var response = createAndPlacePosNotificationResponse.ToJson();

                        // A TransferResult.Error outcome is logged but still returned as a normal
                        // response whose Data holds the full result object.
                        if (createAndPlacePosNotificationResponse.Result == Enumerations.TransferResult.Error)
                            Utilities.LogMessage(ipAddress, true, Strings.Process_bank_transfer_Error, createAndPlacePosNotificationResponse.ErrorDescription);

                        return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = response };
                    }
                    catch (Exception)
                    {
                        // The exception itself is not logged in this branch; the client only gets
                        // UnknownError with empty Data.
                        return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { ErrorNumber = (int)ClientServerResponseErrors.UnknownError, ErrorDescription = Strings.Sync_Cannot_Get_Chargeback_Information_Error, RequestID = "Response_" + request.Request, Data = string.Empty };
                    }
                }
            }

            // Hands out the communications password to a client that proves who it is with a
            // passcode and a first name. Every path that doesn't end in the success return falls
            // through to one NoPasswordFoundError response, so the client can't tell which check
            // failed; the reason appears only in the server log.
            if (request.Request == ClientServerRequestTypes.CheckCredentials.ToString())
            {
                if (App.Engine.IsHubProcessor)
                {
                    if (!request.RequestID.StartsWith("EndLiveSyncSession"))
                        Utilities.LogMessage(ipAddress, false, Strings.Sync_Check_Credentials);

                    try
                    {
                        // The passcode travels in pwrm.Password and is used to look up a user tag.
                        // A null model or a null first name raises an exception, which the catch
                        // below turns into an UnknownError.
                        var pwrm = request.Data.FromJson<PasswordRecoveryModel>();
                        var userTag = App.Engine.DatabaseManager.GetUserTag(pwrm.Password);
                        string response;

                        // Only a tag whose validity is Present passes; a null tag or any other
                        // validity goes to the logging branches in the else.
                        if (userTag != null && userTag.UserTagValidity == UserTagValidity.Present)
                        {
                            // Names are compared after trimming and lower-casing both sides, so "
                            // ABC " on the tag matches "abc" from the client.
                            if (userTag.FirstName.Trim().ToLower() == pwrm.FirstName.Trim().ToLower())
                            {
                                // The client has to send the previous password in encrypted form.
                                // It must decrypt to exactly the current CommunicationsPassword,
                                // or nothing is returned.
                                var previousPassword = Cryptography.Decrypt(pwrm.CommunicationKeccakPasswordHash);

                                if (!string.IsNullOrEmpty(previousPassword))
                                {
                                    // A decrypted value that is non-empty but different logs
                                    // nothing, and the request ends in the generic
                                    // NoPasswordFoundError below.
                                    if (previousPassword == App.Engine.CommunicationsPassword)
                                    {
                                        // On success the current password is serialized as JSON
                                        // into Data.
                                        response = App.Engine.CommunicationsPassword.ToJson();
                                        return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = response };
                                    }
                                }
                                else
                                {
                                    Utilities.LogMessage(ipAddress, true, Strings.Check_Credentials_Error_No_Password_Available);
                                }
                            }
                            else
                            {
                                Utilities.LogMessage(ipAddress, true, Strings.Check_Credentials_Error_First_Name_Incorrect);
                            }
                        }
                        else
                        {
                            if (userTag == null)
                            {
                                // The passcode is logged as "***", so log output never contains
                                // the value the client sent.
                                Utilities.LogMessage(ipAddress, true, Strings.Check_Credentials_Error_Passcode_Invalid, "***");
                            }
                            else if (userTag.UserTagValidity == UserTagValidity.Future)
                            {
                                // A tag that is not yet valid is logged with its DateFrom, and an
                                // expired one with its DateTo. Any validity other than Present or
                                // Future is reported as expired.
                                Utilities.LogMessage(ipAddress, true, Strings.Check_Credentials_Error_Passcode_Not_Yet_Valid, userTag.DateFrom, "***");
                            }
                            else
                            {
                                Utilities.LogMessage(ipAddress, true, Strings.Check_Credentials_Error_Passcode_Date_Expired, userTag.DateTo, "***");
                            }
                        }

                        // The error description is a fixed English sentence rather than a resource
                        // string, and Data is empty.
                        return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { ErrorNumber = (int)ClientServerResponseErrors.NoPasswordFoundError, ErrorDescription = "No password found for the first name and the passcode that was supplied", RequestID = "Response_" + request.Request, Data = string.Empty };
                    }
                    catch (Exception ex)
                    {
                        // Lookup, decryption and parse failures all end up here as UnknownError.
                        // Only the exception message is logged.
                        Utilities.LogMessage(ipAddress, false, Strings.Check_Credentials_Error, ex.Message);
                        return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { ErrorNumber = (int)ClientServerResponseErrors.UnknownError, ErrorDescription = Strings.Check_Credentials_Error, RequestID = "Response_" + request.Request, Data = string.Empty };
                    }
                }
            }

            // The only block with no IsHubProcessor check, so non-hub engines answer it too.
            // request.Data is used directly as the key into PointInTimeEngine.
            if (request.Request == ClientServerRequestTypes.GetOodiCaption.ToString())
            {
                var pipeRuntime = App.Engine.PointInTimeEngine;

                // If the key is absent nothing is logged, and the method falls through to null
                // like an unknown request.
                if (pipeRuntime.ContainsKey(request.Data))
                {
                    Utilities.LogMessage(ipAddress, false, Strings.OVPC_Caption);
                    var caption = pipeRuntime[request.Data].OodiCaption;
                    var response = caption.ToJson();
                    return new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = response };
                }
            }

            // Null means unhandled: the name matched nothing, a hub-only request reached a non-hub
            // engine, or GetOodiCaption got an unknown key.
            return null;
        }

        /// <summary>
        /// Runs the async hardware command on the thread pool and blocks on .Result. The await
        /// inside Task.Run has no caller synchronization context to return to, so the wait can't
        /// deadlock on one. Exceptions arrive wrapped in an AggregateException.
        /// </summary>
        private HardwareResponse? ExecuteHardwareRequest(TcpListenerConnection connection, HardwareRequest request, string ipAddress, bool isPermittedIPAddress)
        {
            var result = Task.Run(async () => await AppShell.CommandService.ExecuteHardwareCommand(request, ipAddress, isPermittedIPAddress)).Result;
            return result;
        }

        /// <summary>
        /// Applies records pushed by a client in the return direction. It gathers conflicting items
        /// without the flag that Save passes, asks the client for extra table versions with
        /// GetTableVersionsReturn, filters the items, saves them and returns an anonymous JSON
        /// object holding a response, the failure count and the fail log.
        /// </summary>
        private string SaveReturn(string data, TcpListenerConnection connection, string ipAddress, bool isHubClientRequest, string ipAddressString)
        {
            // This list starts with the versions the client sent and grows inside the callback
            // below. FilterConflictingItems later sees the combined list.
            var versions = data.FromJson<List<TableVersion>>();
            var failLog = new StringBuilder();
            int fails = 0;
            bool overruleFailed = false;
            // The same options object goes to GetConflictingItems, FilterConflictingItems and
            // GetConflictingItem, so all three work from the same activity settings.
            var options = GetActivityOptions();
            // The callback runs synchronously inside GetConflictingItems. For each non-empty
            // msgChain it sends a request over this same connection and waits for the reply, so
            // the client has to stay responsive while its own save is in progress.
            var conflictingItems = App.Engine.DatabaseManager.GetConflictingItems(out var total, options, false, (msgChain) =>
            {
                if (!string.IsNullOrEmpty(msgChain))
                {
                    var sendResult = connection.SendMessageAndReceive(ClientServerRequestTypes.GetTableVersionsReturn.ToString(), msgChain);
                    // The reply is encrypted JSON. It is unwrapped to a
                    // ClientServerRequestResponse, and only its Data string is kept to be parsed
                    // as table versions.
                    sendResult = sendResult.FromCryptJson<ClientServerRequestResponse>().Data;
                    var result = JsonConvert.DeserializeObject<List<TableVersion>>(sendResult);

                    // A reply of "[]" parses to an empty list and a reply of "null" parses to
                    // null; both set overruleFailed. Only the non-null case adds anything to
                    // versions.
                    if (result == null || result.Count == 0)
                    {
                        Utilities.LogMessage(ipAddress, true, Strings.Error_No_Version_Information_Corresponding_Version);
                        overruleFailed = true;
                    }

                    if (result != null)
                        versions.AddRange(result); //it doesnt know which ones the user doesnt have or had zero actions of but still need
                }
            });

            // Once any callback reply was empty or missing, nothing is saved. At this point fails
            // is still 0 and failLog is empty, so the client gets only the error response.
            if (overruleFailed)
            {
                var result = new
                {
                    response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { ErrorNumber = (int)ClientServerResponseErrors.UnknownError, ErrorDescription = Strings.Error_No_Version_Information_Corresponding_Version },
                    fails,
                    failLog = failLog.ToString()
                };

                var iresult = result.ToJson();
                return iresult;
            }

            // fails is overwritten here by the filter's count. The items returned are the ones
            // that survived filtering against the combined version list.
            var items = App.Engine.DatabaseManager.FilterConflictingItems(out fails, out var filterFailLog, conflictingItems, versions, options);

            foreach (var item in items)
            {
                // Settings are never written on a hub, and skipping them doesn't count as a
                // failure.
                if (item is Setting && App.Engine.IsHubProcessor) { continue; }

                // Items only get saved when SetChangeDate succeeds; a false result counts as one
                // failure and the item is not stored.
                if (App.Engine.DatabaseManager.SetChangeDate(item, false, false))
                {
                    if (item is ShooterDataModel shooterDataModel)
                    {
                        var shooter = shooterDataModel;
                        // Shooter records get a birth-year correction from the social security
                        // number before they are saved. The last flag is false here but true in
                        // Save. The save result is not checked.
                        App.Engine.SharedDatabaseManager.ConditionalFixBirthYearFromSocialSecurityNumber(shooter, true, true, true, false, false);
                        var isItemSaved = App.Engine.SharedDatabaseManager.SaveItem(shooter);
                    }
                    else
                    {
                        // Other item types go straight to SharedDatabaseManager.SaveItem with
                        // false as the second argument.
                        App.Engine.SharedDatabaseManager.SaveItem(item, false);
                    }

                    // The item is read back through GetConflictingItem so that the log shows its
                    // RowGuid and its stored LastChangeDate as yyyyMMdd, meaning four-digit year,
                    // then month and day with no separators.
                    var log = App.Engine.DatabaseManager.GetConflictingItem(item, options, true);
                    var msg = Strings.Succesfully_Updated_Or_Added + log.RowGuid + " ( " + Strings.Change_Date + log.LastChangeDate.ToString("yyyyMMdd") + ")";

                    // A hub logs through Utilities and any other engine through
                    // App.Engine.LogMessage, so the same message ends up in different logs
                    // depending on the role.
                    if (App.Engine.IsHubProcessor)
                    {
                        Utilities.LogMessage(ipAddress, false, msg);
                    }
                    else
                    {
                        App.Engine.LogMessage(ipAddress, false, msg);
                    }
                }
                else
                {
                    // An error occured updating the item, it cannot be reached in this version
                    // however in the future it might be that it cannot be updated due to errors
                    fails++;
                }
            }

            // The filter's fail log is appended only after the loop, and the loop adds no text.
            // The resulting log therefore equals the filter's log, while fails also counts the
            // save-loop failures.
            failLog.Append(filterFailLog);

            {
                // The anonymous object copies fails and the log text when it is built.
                // ProcessAllItemsInList runs afterwards and can't change the returned counts. The
                // response has no error fields set.
                var result = new
                {
                    response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { },
                    fails,
                    failLog = failLog.ToString()
                };

                // Process based on the item type
                ProcessAllItemsInList(items);

                // Store the result in a variable
                var jsonResult = result.ToJson();
                // Return the JSON string
                return jsonResult;
            }
        }




        /// <summary>
        /// Does the same job as SaveReturn, with four differences: it passes true to
        /// GetConflictingItems, it asks the client for versions with GetTableVersions, it
        /// broadcasts a chat message for shooter changes coming from hub clients, and it reports
        /// success as a plain object rather than a ClientServerRequestResponse.
        /// </summary>
        private string Save(string data, TcpListenerConnection connection, string ipAddress, bool isHubClientRequest, string ipAddressString)
        {
            var versions = data.FromJson<List<TableVersion>>();
            var failLog = new StringBuilder();
            int fails = 0;
            bool overruleFailed = false;
            var options = GetActivityOptions();
            // The callback works as in SaveReturn: a synchronous round trip on this connection for
            // each non-empty msgChain, and an empty or null reply stops the save before anything
            // is written.
            var conflictingItems = App.Engine.DatabaseManager.GetConflictingItems(out var total, options, true, (msgChain) =>
            {
                if (!string.IsNullOrEmpty(msgChain))
                {
                    var sendResult = connection.SendMessageAndReceive(ClientServerRequestTypes.GetTableVersions.ToString(), msgChain);
                    sendResult = sendResult.FromCryptJson<ClientServerRequestResponse>().Data;
                    var result = JsonConvert.DeserializeObject<List<TableVersion>>(sendResult);

                    if (result == null || result.Count == 0)
                    {
                        Utilities.LogMessage(ipAddress, true, Strings.Error_No_Version_Information_Corresponding_Version);
                        overruleFailed = true;
                    }

                    if (result != null)
                        versions.AddRange(result); //it doesnt know which ones the user doesnt have or had zero actions of but still need
                }
            });

            // Returns the error summary without touching the database. fails is still 0 here.
            if (overruleFailed)
            {
                var result = new
                {
                    response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { ErrorNumber = (int)ClientServerResponseErrors.UnknownError, ErrorDescription = Strings.Error_No_Version_Information_Corresponding_Version },
                    fails,
                    failLog = failLog.ToString()
                };

                return result.ToJson();
            }

            // Only items that pass the filter get saved; fails starts from the filter's count.
            var items = App.Engine.DatabaseManager.FilterConflictingItems(out fails, out var filterFailLog, conflictingItems, versions, options);

            foreach (var item in items)
            {
                // The empty branch means settings are skipped on a hub; they are neither saved nor
                // counted as failures.
                if (item is Setting && App.Engine.IsHubProcessor)
                {
                }
                else if (App.Engine.DatabaseManager.SetChangeDate(item, false, false))
                {
                    if (item is ShooterDataModel shooterDataModel)
                    {
                        var shooter = shooterDataModel;
                        // Here the final flag of the birth-year fix is true. fixResult and
                        // saveResult are stored but never read.
                        var fixResult = App.Engine.SharedDatabaseManager.ConditionalFixBirthYearFromSocialSecurityNumber(shooter, true, true, true, false, true);
                        var saveResult = App.Engine.SharedDatabaseManager.SaveItem(shooter);

                        // Only for requests from hub clients: a LiveSyncMessage naming the
                        // shooter's RowGuid, coloured with ColorShooterChangeReceived, is saved
                        // locally and then broadcast as a LiveSyncMessage request. The sender's IP
                        // string is passed along as well.
                        if (isHubClientRequest)
                        {
                            var uuid = shooter.RowGuid;
                            var colortext = App.Engine.Configuration.ColorShooterChangeReceived;
                            var chatMessage = new LiveSyncMessage($"Lid [{uuid}] is gewijzigd.", colortext);
                            var reply = App.Engine.DatabaseManager.SaveItem(chatMessage);
                            // The value BroadCast returns is discarded, so the loop moves on to
                            // the next item without waiting for the broadcast or checking its
                            // outcome.
                            _ = App.Engine.LiveSyncServer.BroadCast(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { Data = chatMessage.ToJson() }, ClientServerRequestTypes.LiveSyncMessage.ToString(), ipAddressString);
                        }
                    }
                    else
                    {
                        // Non-shooter items are saved without any broadcast, whoever sent them.
                        App.Engine.SharedDatabaseManager.SaveItem(item, false);
                    }

                    // The item is re-read after saving so that the log line reflects the stored
                    // RowGuid and change date.
                    var log = App.Engine.DatabaseManager.GetConflictingItem(item, options, true);
                    var msg = Strings.Succesfully_Updated_Or_Added + log.RowGuid + " ( " + Strings.Change_Date + log.LastChangeDate.ToString("yyyyMMdd") + ")";

                    if (App.Engine.IsHubProcessor)
                    {
                        Utilities.LogMessage(ipAddress, false, msg);
                    }
                    else
                    {
                        App.Engine.LogMessage(ipAddress, false, msg);
                    }
                }
                else
                {
                    // In the future it might be the case that error occurs when updating this item
                    fails++;
                }
            }

            // As in SaveReturn, the final fail log is just the filter's log text.
            failLog.Append(filterFailLog);
            {
                // The response is an anonymous object with Result "Succes" and NoError, not a
                // ClientServerRequestResponse. A client that parses both Save and SaveReturn
                // summaries has to accept both shapes. The counts are fixed before
                // ProcessAllItemsInList runs.
                var result = new
                {
                    response = new { Result = "Succes", ErrorNumber = (int)ClientServerResponseErrors.NoError, ErrorDescription = string.Empty },
                    fails,
                    failLog = failLog.ToString()
                };

                // Process based on the item type
                ProcessAllItemsInList(items);

                // Return the result as a JSON string
                return result.ToJson();
            }
        }
    }
}
