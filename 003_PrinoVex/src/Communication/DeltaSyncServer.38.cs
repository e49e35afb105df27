/*
 * Answers one request received from a sync client with a JSON reply. CreateServerResponse reads a
 * message through Receive(_html) and dispatches on its request name. Most names fetch one
 * unfiltered table from App.Engine.Database into a matching list on the reply. "Sync_Data" runs a
 * longer exchange: it keeps receiving member messages until one is marked Done, and then gathers
 * many tables filtered by that final message. Along the way it sets the class field metSepMan,
 * which other code in the class can read. The returned done flag is true only when no request was
 * received.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Communication.Models;
using PrinoVex.Exceptions;
using PrinoVex.Helpers;
using System.Net.Sockets;

namespace PrinoVex.Communication
{
    partial class DeltaSyncServer
    {
        /// <summary>
        /// Returns the serialized reply and a done flag. When a request is present the reply is
        /// built and done is false. When no request arrives the result is (null, true). When
        /// useCryptic is set, it is handed to AsJson to choose the output form.
        /// </summary>
        public async Task<(string response, bool done)> CreateServerResponse(bool useCryptic)
        {
            // Receive is given the _html field. Its result supplies the request name and, in the
            // "Sync_Data" loop, the Done flag and the IpAddress payload.
            var received = Receive(_html);
            // A null or empty request name skips the switch entirely and gives (null, true).
            // Unknown non-empty names reach the default branch instead.
            if (!string.IsNullOrEmpty(received.Request))
            {
                // Every reply is created with the communications password from the engine. The
                // cases below rebuild it the same way before filling in their own list.
                var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);

                // The reply ID echoes the request name with a "Response_" prefix. For example,
                // "GetCaliber" becomes "Response_GetCaliber", so the client can match the reply to
                // its request.
                response.RequestID = "Response_" + received.Request;

                // Each case fills one list property, except "Sync_Data", which fills many. Any
                // name not listed here throws, so adding a new request type needs a new case.
                switch (received.Request)
                {
                    // Returns a reply that holds only the password and the
                    // "Response_Shooter_Data_Sync" ID, with no data lists set.
                    case "Shooter_Data_Sync":
                        break;

                    // Sends back the stored "SyncDataVersion" setting as plain Data. Its Value is
                    // read directly, so the lookup must return a setting object.
                    case "CheckSyncDataVersion":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var serverDataVersion = await App.Engine.Database.GetSetting("SyncDataVersion");
                        response.Data = serverDataVersion.Value;
                        break;

                    case "Setting":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        // Like most single-table cases below, this passes the server instance
                        // itself to the database getter and puts the result in one list property.
                        var settings = await App.Engine.Database.GetSettings(this);
                        response.SettingsList = settings;
                        break;

                    case "UserSettings":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        // The "UnFiltered" getters used by these single-table cases take the
                        // server instance. The "Sync_Data" branch instead calls the filtered
                        // variants with a client-supplied string.
                        var usersettings = await App.Engine.Database.GetUserSettingsUnFiltered(this);
                        response.UserSettingsList = usersettings;
                        break;

                    case "GetAttendedMemberList":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        // Current attendance goes into AttendanceList. The same property is filled
                        // again, by a filtered query, in "Sync_Data".
                        var attendedMembers = await App.Engine.Database.GetAttendanceUnFiltered(this);
                        response.AttendanceList = attendedMembers;
                        break;

                    case "GetAttendedMemberHistoryList":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        // Attendance history is sent separately from current attendance, in its
                        // own list property.
                        var attendedHistoryMembers = await App.Engine.Database.GetAttendanceHistoryUnFiltered(this);
                        response.AttendanceHistoryList = attendedHistoryMembers;
                        break;

                    case "GetTargetsList":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var targetsList = await App.Engine.Database.GetTargetsUnFiltered(this);
                        response.TargetList = targetsList;
                        break;
                    
                    case "GetSytarexDataList":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var sytarexCardsList = await App.Engine.Database.GetSytarexCardsUnFiltered(this);
                        response.SytarexCardList = sytarexCardsList;
                        break;

                    case "GetIntroduceeData":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var introduceeRegistersList = await App.Engine.Database.GetIntroduceeRegistersUnFiltered(this);
                        response.IntroduceeRegisterList = introduceeRegistersList;
                        break;

                    case "GetUsersTaggedForShootingLeave":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var userTagsList = await App.Engine.Database.GetUserTagsUnFiltered(this);
                        response.UserTagsList = userTagsList;
                        break;

                    case "GetUsersTaggedTypesForShootingLeave":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var userTagsTypeList = await App.Engine.Database.GetUserTagTypesUnFiltered(this);
                        response.UserTagTypesList = userTagsTypeList;
                        break;

                    // The request name differs from the getter name here.
                    // "GetWeaponsInSafetyContainer" maps to GetWeaponsUnFiltered and fills
                    // WeaponList.
                    case "GetWeaponsInSafetyContainer":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var weaponsList = await App.Engine.Database.GetWeaponsUnFiltered(this);
                        response.WeaponList = weaponsList;
                        break;

                    case "GetWeaponHandoutUnFiltered":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var weaponsHandoutList = await App.Engine.Database.GetWeaponHandoutUnFiltered(this);
                        response.WeaponsHandoutHistoryList = weaponsHandoutList;
                        break;

                    // "GetIddTypes" fills SytarexTypeList, the same property that "Sync_Data"
                    // fills from GetIddTypes.
                    case "GetIddTypes":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var typesList = await App.Engine.Database.GetIddTypes(this);
                        response.SytarexTypeList = typesList;
                        break;

                    case "GetSytarexResults":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var resultsList = await App.Engine.Database.GetSytarexResults(this);
                        response.SytarexResultsList = resultsList;
                        break;

                    case "GetMemberCategories":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var categoriesList = await App.Engine.Database.GetMemberCategories(this);
                        response.MemberCategoriesList = categoriesList;
                        break;

                    case "GetWeaponTypes":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var typesWeaponsList = await App.Engine.Database.GetWeaponTypes(this);
                        response.WeaponTypesList = typesWeaponsList;
                        break;

                    case "GetCaliber":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var calibersList = await App.Engine.Database.GetCaliber(this);
                        response.CaliberList = calibersList;
                        break;

                    case "GetCaliberTypes":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var typesCaliberList = await App.Engine.Database.GetCaliberTypes(this);
                        response.CaliberTypesList = typesCaliberList;
                        break;

                    case "GetAmmunitionCategories":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var ammunitionCategoriesList = await App.Engine.Database.GetAmmunitionCategories(this);
                        response.AmmunitionCategoriesList = ammunitionCategoriesList;
                        break;

                    case "GetAmmunition":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var ammoList = await App.Engine.Database.GetAmmunition(this);
                        response.AmmunitionList = ammoList;
                        break;

                    case "GetWeaponCategories":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        // The local is named for office categories, but it holds the result of
                        // GetWeaponCategories and fills WeaponCategoriesList.
                        var officeCategoriesList = await App.Engine.Database.GetWeaponCategories(this);
                        response.WeaponCategoriesList = officeCategoriesList;
                        break;

                    case "GetUserRoles":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var rolesList = await App.Engine.Database.GetUserRoles(this);
                        response.UserRolesList = rolesList;
                        break;

                    case "GetCanteenItemsList":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var canteenItemsList = await App.Engine.Database.GetCanteenItemsUnFiltered(this);
                        response.CanteenItemsList = canteenItemsList;
                        break;

                    // "GetFinancialTransactionsList" is served from the wallet transaction history
                    // table.
                    case "GetFinancialTransactionsList":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var financialTransactionsList = await App.Engine.Database.GetWalletTransactionHistoryUnFiltered(this);
                        response.WalletTransactionHistoryList = financialTransactionsList;
                        break;

                    // Canteen sales come from the sales data history table.
                    case "GetCanteenSalesList":
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;

                        var canteenSalesList = await App.Engine.Database.GetSalesDataHistoryUnFiltered(this);
                        response.SalesDataHistoryList = canteenSalesList;
                        break;

                    case "Sync_Data":
                        //Eerst status van alle leden opvragen
                        List<ShooterDataModel> shooterList = new List<ShooterDataModel>();
                        // Starts as a fresh object that is not Done, so the loop below runs at
                        // least once. After the loop, this variable holds the final message, the
                        // one that ended it.
                        RequestDeltaSyncClientConnect sendYouLaterMyLoveConnect2 = new RequestDeltaSyncClientConnect();

                        // Keeps reading client messages until one arrives with Done set. Each
                        // message may name one member whose data should be returned.
                        while (!sendYouLaterMyLoveConnect2.Done)
                        {
                            sendYouLaterMyLoveConnect2 = Receive(_html);
                            // Reset on every message, so after the loop metSepMan is "0" unless
                            // the final message itself named a member that was found.
                            metSepMan = "0";
                            // A message without an IpAddress is skipped, but it can still end the
                            // loop through its Done flag.
                            if (sendYouLaterMyLoveConnect2.IpAddress != null)
                            {
                                // The payload is split on ':'. The first part is the encrypted
                                // member ID and the second is the value stored in metSepMan. For
                                // example, "X:Y" yields "X" for decryption and "Y" for metSepMan.
                                string[] encrypted = sendYouLaterMyLoveConnect2.IpAddress.Split(':');

                                // Decrypts the member ID with AES-256, using the engine's base64
                                // key string as the key.
                                string memberID = CipherUtility.Decrypt_AES256(encrypted[0], App.Engine.BlowFishCodeBase64String);

                                // The decrypted ID is looked up as a string. A null result means
                                // no matching member, and that message adds nothing.
                                var shooterData = await App.Engine.Database.GetShooterData(memberID);

                                // The second split part is read only for a found member, so those
                                // payloads must contain a colon or indexing encrypted[1] throws.
                                if (shooterData != null)
                                {
                                    //Stuur sepMan mee
                                    metSepMan = encrypted[1];

                                    // Shooters are collected in arrival order. A member sent twice
                                    // is added twice.
                                    shooterList.Add(shooterData);
                                }
                            }
                        }

                        // Replaces the reply created before the switch. The ID is rebuilt exactly
                        // as at the top, and the members gathered in the loop are attached as
                        // ShooterList.
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                        response.RequestID = "Response_" + received.Request;
                        response.ShooterList = shooterList;

                        // Holds one entry for every master-data row returned below, whether or not
                        // that member's shooter data is found.
                        List<MemberChangedDateResponse> changedMemberStatus = new List<MemberChangedDateResponse>();

                        //Als laatste de alle data sync tabellen
                        //shooterdatamaster
                        List<ShooterDataModel> changedShooterList = new List<ShooterDataModel>();

                        // From here on, every filtered query receives the IpAddress of the final
                        // message, the one that had Done set, not the payloads collected in the
                        // loop.
                        var changedShooters = await App.Engine.Database.GetShooterMasterData(sendYouLaterMyLoveConnect2.IpAddress);

                        // A null result leaves both changed lists empty, but they are still
                        // assigned to the reply.
                        if (changedShooters != null)
                        {
                            foreach(var shooterMasterData in changedShooters)
                            {
                                // Starts as an empty model. For MemberID 0 it is never replaced,
                                // so an empty shooter entry is added to the changed list.
                                ShooterDataModel shooterData = new ShooterDataModel();

                                // Member ID 0 gets a status entry looked up under ID 0, without a
                                // shooter-data lookup.
                                if (shooterMasterData.MemberID == 0)
                                {
                                    var memberStatus = App.Engine.Database.GetMemberStatusChangedDate(0);
                                    // DateTime.MinValue stands in when no status-change record
                                    // exists, so every row still gets a date.
                                    DateTime memberChangedDateTime = DateTime.MinValue;

                                    if (memberStatus != null)
                                    {
                                        memberChangedDateTime = memberStatus.ChangedDateTime;
                                    }

                                    MemberChangedDateResponse memberChangedDateResponse = new MemberChangedDateResponse();
                                    memberChangedDateResponse.MemberID = shooterMasterData.MemberID;
                                    memberChangedDateResponse.ChangedDateTime = memberChangedDateTime;

                                    changedMemberStatus.Add(memberChangedDateResponse);

                                }
                                else
                                {
                                    // Replaces the empty model with the stored data. This can be
                                    // null, in which case only the status entry below is kept.
                                    shooterData = await App.Engine.Database.GetShooterData(shooterMasterData.MemberID.ToString());

                                    // The status-change date is fetched for every non-zero member,
                                    // even when the shooter lookup above returned null.
                                    var memberStatus = App.Engine.Database.GetMemberStatusChangedDate(shooterMasterData.MemberID);
                                    DateTime memberChangedDateTime = DateTime.MinValue;

                                    if (memberStatus != null)
                                    {
                                        memberChangedDateTime = memberStatus.ChangedDateTime;
                                    }

                                    MemberChangedDateResponse memberChangedDateResponse = new MemberChangedDateResponse();
                                    memberChangedDateResponse.MemberID = shooterMasterData.MemberID;
                                    memberChangedDateResponse.ChangedDateTime = memberChangedDateTime;

                                    changedMemberStatus.Add(memberChangedDateResponse);
                                }

                                // Example: master rows for IDs 0 and 7, with no stored data for 7.
                                // ChangedMemberStatusList then gets two entries, while
                                // ChangedShooterList gets only the empty model from ID 0.
                                if (shooterData != null)
                                {
                                    changedShooterList.Add(shooterData);
                                }
                            }
                        }

                        // Both lists are set even when empty, so the client receives empty lists
                        // rather than missing ones.
                        response.ChangedMemberStatusList = changedMemberStatus;
                        response.ChangedShooterList = changedShooterList;

                        //Attendance
                        var attedanceList = await App.Engine.Database.GetAttendance(sendYouLaterMyLoveConnect2.IpAddress);
                        // From here the reply mixes filtered tables, which take the final
                        // message's IpAddress, with full tables fetched through the server
                        // instance, such as types, calibers and roles.
                        response.AttendanceList = attedanceList;

                        //AttendanceHistory
                        var attendanceHistoryList = await App.Engine.Database.GetAttendanceHistory(sendYouLaterMyLoveConnect2.IpAddress);
                        response.AttendanceHistoryList = attendanceHistoryList;

                        //Targets
                        var targets = App.Engine.Database.GetTargets(sendYouLaterMyLoveConnect2.IpAddress).Result;
                        response.TargetList = targets;

                        //WeaponHandOut
                        var weaponHandOuts = await App.Engine.Database.GetWeaponHandout(sendYouLaterMyLoveConnect2.IpAddress);
                        response.WeaponsHandoutHistoryList = weaponHandOuts;

                        //SYTAREX
                        var sytarexCards = await App.Engine.Database.GetSytarexCards(sendYouLaterMyLoveConnect2.IpAddress);
                        response.SytarexCardList = sytarexCards;

                        //SytarexResults
                        var sytarexResults = await App.Engine.Database.GetSytarexResults(this);
                        response.SytarexResultsList = sytarexResults;

                        //SytarexTypes
                        var sytarexTypes = await App.Engine.Database.GetIddTypes(this);
                        response.SytarexTypeList = sytarexTypes;

                        //Canteen data

                        var canteenItems = await App.Engine.Database.GetCanteenItems(sendYouLaterMyLoveConnect2.IpAddress);
                        response.CanteenItemsList = canteenItems;

                        var walletTransactionHistories = await App.Engine.Database.GetWalletTransactionHistory(sendYouLaterMyLoveConnect2.IpAddress);
                        response.WalletTransactionHistoryList = walletTransactionHistories;

                        var salestransactionHistories = await App.Engine.Database.GetSalesDataHistory(sendYouLaterMyLoveConnect2.IpAddress);
                        response.SalesDataHistoryList = salestransactionHistories;

                        //Users tagged for leave
                        var userTags = await App.Engine.Database.GetUserTags(sendYouLaterMyLoveConnect2.IpAddress);
                        response.UserTagsList = userTags;

                        // Tag types are sent in full, while the user tags above are filtered.
                        var userTypes = await App.Engine.Database.GetUserTagTypes(this);
                        response.UserTagTypesList = userTypes;

                        //Weapons in safety container
                        var weapons = await App.Engine.Database.GetWeapons(sendYouLaterMyLoveConnect2.IpAddress);
                        response.WeaponList = weapons;

                        //Introducee registers
                        var introduceesRegisters = await App.Engine.Database.GetIntroduceeRegisters(sendYouLaterMyLoveConnect2.IpAddress);
                        response.IntroduceeRegisterList = introduceesRegisters;

                        //Weapons type in safety container
                        var weaponTypes = await App.Engine.Database.GetWeaponTypes(this);
                        response.WeaponTypesList = weaponTypes;

                        //Caliber type in safety container
                        var caliberTypes = await App.Engine.Database.GetCaliberTypes(this);
                        response.CaliberTypesList = caliberTypes;

                        //Caliber  in safety container
                        var calibers = await App.Engine.Database.GetCaliber(this);
                        response.CaliberList = calibers;

                        //Ammunition categories in safety container
                        var ammunitionCategories = await App.Engine.Database.GetAmmunitionCategories(this);
                        response.AmmunitionCategoriesList = ammunitionCategories;

                        //Ammunition in safety container
                        var ammunitions = await App.Engine.Database.GetAmmunition(this);
                        response.AmmunitionList = ammunitions;

                        //Weapon categories in safety container
                        var weaponCategories = await App.Engine.Database.GetWeaponCategories(this);
                        response.WeaponCategoriesList = weaponCategories;

                        //UserRoles
                        var userRoles = await App.Engine.Database.GetUserRoles(this);
                        response.UserRolesList = userRoles;

                        //Member types
                        var memberTypes = await App.Engine.Database.GetMemberCategories(this);
                        response.MemberCategoriesList = memberTypes;

                        // Falls through to serialization with ShooterList, both changed lists and
                        // all the table lists filled.
                        break;

                    default:
                        // Any request name not matched above ends the call with a
                        // ShooterException, and no reply is serialized.
                        throw new ShooterException("Geen request gedefinieerd");
                }

                // Serialization happens once for every case that breaks normally. The false flag
                // tells the caller that a request was handled.
                return (response.AsJson(useCryptic), false);
            }

            // Reached only when Receive produced no request name. The null reply with done true
            // signals that nothing was handled.
            return (null, true);
        }
    }
}
