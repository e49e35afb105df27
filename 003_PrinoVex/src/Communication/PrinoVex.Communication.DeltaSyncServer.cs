/*
 * Answers client requests by matching each request's runtime type and calling the matching
 * App.Engine.Database operation. Every reply is built the same way: a ClientServerRequestResponse
 * keyed with the communications password, tagged with a RequestID derived from the request, and
 * given a Result and, in most branches, a Parameters array of strings. Most of those strings are
 * JSON made with Newtonsoft.Json, and clients read them by position. A request type with no
 * matching case gets an Error reply, so adding a request kind means adding a case here.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using PrinoVex.Api;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using NewRelic.MAUI.Plugin;
using Object = System.Object;

namespace PrinoVex.Communication;

/// <summary>
/// Stateless dispatcher: every branch reads or writes through App.Engine, so its behaviour depends
/// on that shared engine and its database rather than on any field of this class.
/// </summary>
internal class DeltaSyncServer
{
    /// <summary>
    /// Awaits only the database calls in the branch chosen by the request's type, fills one
    /// response object and returns it; no branch stores anything on the instance.
    /// </summary>
    async Task<ClientServerRequestResponse> GetResponse(ClientServerRequest crq)
    {

        // The reply id prefixes the request's Request value, so a request whose Request is "Sync"
        // gets the RequestID "Response_Sync", letting the client pair replies with requests.
        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
        {
            RequestID = "Response_" + crq.Request
        };

        // Type patterns are tested top to bottom, so if one request class ever derived from
        // another listed here, the earlier case would take it.
        switch (crq)
        {
            case RequestCreateBackup rqCreateBackup:

                // The backup call reports failure through its returned text rather than by
                // throwing; an empty string means the backup was written.
                var error = await App.Engine.Database.CreateFullSyncDatabaseUsingShrinkAndRewrite(rqCreateBackup.Filename);

                // Any non-empty text marks the request as Error, and the same text goes back in
                // Message, which stays empty on success.
                response.Result = error == string.Empty ? MobileServerRequestResult.Accepted : MobileServerRequestResult.Error;
                response.Message = error;

                break;

            case RequestDeltaSyncConnect rqConnect:

                // The token check accepts the request only if TokenName is a key of the settings
                // dictionary; the values themselves are not compared.
                var setting2 = await App.Engine.Database.GetSettingsFromPaymentProcessor();

                if (setting2.ContainsKey(rqConnect.TokenName))
                {
                    response.Result = MobileServerRequestResult.Accepted;
                    // On success the reply carries only this computer's NickName, so the client
                    // learns which server it reached.
                    response.Parameters = [App.Engine.ComputerSettings.NickName];
                }
                else
                {
                    response.Result = MobileServerRequestResult.Error;
                    response.Parameters = ["Token does not exist."];
                }

                break;

            case RequestGetShooterIntroduceeInformation rqShooterIntroduceeInformation:

                var shooter = await App.Engine.Database.GetShooterIntroduceeInformation(rqShooterIntroduceeInformation.NumberScanned, rqShooterIntroduceeInformation.IsMemberOfClub);

                // A null lookup becomes an Error with a readable reason; otherwise the whole
                // shooter object goes back as one JSON string in Parameters[0].
                if (shooter == null)
                {
                    response.Result = MobileServerRequestResult.Error;
                    response.Parameters = ["Number could not be converted to a shooter"];
                }
                else
                {
                    response.Result = MobileServerRequestResult.Accepted;
                    response.Parameters = [JsonConvert.SerializeObject(shooter)];
                }

                break;

            case RequestGetMagazineSlotsAndWeapons rqGetSlotsAndWeapons:

                // Always answered as Accepted; the Language value is passed through unchanged to
                // pick the language of the returned data.
                var weapons = await App.Engine.Database.GetMagazineSlots(rqGetSlotsAndWeapons.Language);

                response.Result = MobileServerRequestResult.Accepted;
                response.Parameters = [JsonConvert.SerializeObject(weapons)];
                break;

            case RequestUpdateMemberCategory rqUpdateMemberCategory:

                // Nothing is returned from the update, so the reply is Accepted with no Parameters
                // assigned here.
                await App.Engine.Database.UpdateShooterCategory(rqUpdateMemberCategory.ShooterId,
                    rqUpdateMemberCategory.HandlerUser, rqUpdateMemberCategory.MemberCategory);

                response.Result = MobileServerRequestResult.Accepted;
                break;

            case RequestGetShooterGroupType rqGetShooterGroupType:

                var shooterGroupTypes = await App.Engine.Database.GetShooterGroupType(rqGetShooterGroupType.ShooterId);

                response.Result = MobileServerRequestResult.Accepted;
                response.Parameters = [JsonConvert.SerializeObject(shooterGroupTypes)];
                break;

            case RequestGetWeaponForReservation rqGetWeaponForReservation:

                // Two separate queries are awaited in turn and then sent together as one JSON
                // object with the properties weaponCategories and reservations.
                var weaponCategories = await App.Engine.Database.GetDisciplinesCategoryForShooter(rqGetWeaponForReservation.ShooterId);
                var reservations = await App.Engine.Database.GetWeaponReservationForUser(rqGetWeaponForReservation.ShooterId);

                response.Result = MobileServerRequestResult.Accepted;
                // ReferenceLoopHandling.Ignore skips references that point back to an object
                // already being written, so entity graphs with back-references serialize instead
                // of throwing.
                response.Parameters = [JsonConvert.SerializeObject(new { weaponCategories, reservations }, Formatting.None, new JsonSerializerSettings {ReferenceLoopHandling = ReferenceLoopHandling.Ignore})];
                break;

            case RequestCreateWeaponReservation rqCreateWeaponReservation:

                // The reservation is allowed only when the category and caliber pair is found in
                // the allowed list; a null result is the refusal path.
                var discipline = await App.Engine.Database.GetWeaponDisciplineFromAllowedList(rqCreateWeaponReservation.DisciplineCategoryId, rqCreateWeaponReservation.Caliber);

                if (discipline == null)
                {
                    response.Result = MobileServerRequestResult.Error;
                    response.Parameters = ["Not allowed to create weapon reservation"];                
                }
                else
                {
                    var weaponType = await App.Engine.Database.CreateNewWeaponReservation(rqCreateWeaponReservation.ShooterId, discipline.Id);
                    // The discipline's Description is copied onto the returned reservation type so
                    // the client gets it in the JSON without a second lookup.
                    weaponType.Description = discipline.Description;
                    
                    response.Result = MobileServerRequestResult.Accepted;
                    // The export file is built after the reservation exists, so Parameters[0]
                    // already reflects it; Parameters[1] is the new reservation as JSON.
                    response.Parameters = [await App.Engine.Database.CreateExportFileWeaponMagazineSlots(),  JsonConvert.SerializeObject(weaponType, Formatting.None, new JsonSerializerSettings {ReferenceLoopHandling = ReferenceLoopHandling.Ignore})];
                }
                break;

            case RequestCancelWeaponReservation rqCancelWeaponReservation:

                // Cancelling, like confirming below, is followed by a fresh slot export so the
                // client can replace its copy in one round trip.
                await App.Engine.Database.CancelWeaponReservation(rqCancelWeaponReservation.WeaponReservationId,
                    rqCancelWeaponReservation.HandlerUser);

                response.Result = MobileServerRequestResult.Accepted;
                response.Parameters = [await App.Engine.Database.CreateExportFileWeaponMagazineSlots()];
                break;

            case RequestConfirmWeaponReservation rqConfirmWeaponReservation:

                // Confirming ties the reservation to the given SlotNumber before the export is
                // built, so the returned export shows the slot as taken.
                await App.Engine.Database.AcceptWeaponReservation(rqConfirmWeaponReservation.WeaponReservationId,
                    rqConfirmWeaponReservation.SlotNumber);

                response.Result = MobileServerRequestResult.Accepted;
                response.Parameters = [await App.Engine.Database.CreateExportFileWeaponMagazineSlots()];
                break;

            case RequestFindWeaponForShooter rqFindWeaponForShooter:

                // The search text is narrowed by ShooterId, unlike the armoury search below, which
                // searches on the text alone.
                var results = await App.Engine.Database.FindWeaponForHandout(rqFindWeaponForShooter.Search,
                    rqFindWeaponForShooter.ShooterId);

                response.Result = MobileServerRequestResult.Accepted;
                response.Parameters = [JsonConvert.SerializeObject(results)];
                break;

            case RequestFindArmouryList rqFindArmouryList:

                var weaponList = await App.Engine.Database.FindWeapon(rqFindArmouryList.Search);

                response.Result = MobileServerRequestResult.Accepted;
                response.Parameters = [JsonConvert.SerializeObject(weaponList)];
                break;

            case RequestGetUserInformationWeaponsAccepted rqGetUserInformationWeaponsAccepted:

                // Loop handling is ignored here too, because the shooter's accepted weapons are
                // serialized as loaded entities.
                var weaponsUserHas = await App.Engine.Database.GetUserInformationOnWeapons(rqGetUserInformationWeaponsAccepted.ShooterId);

                response.Result = MobileServerRequestResult.Accepted;
                response.Parameters = [JsonConvert.SerializeObject(weaponsUserHas, Formatting.None, new JsonSerializerSettings {ReferenceLoopHandling = ReferenceLoopHandling.Ignore})];
                break;

            case RequestUploadShooterPicture rqUploadShooterPicture:

                // The picture bytes are stored together with HandlerUser; the reply is a bare
                // Accepted with no Parameters assigned.
                await App.Engine.Database.UploadShooterPicture(rqUploadShooterPicture.ShooterId, rqUploadShooterPicture.PictureArray,
                    rqUploadShooterPicture.HandlerUser);

                response.Result = MobileServerRequestResult.Accepted;
                break;

            case RequestDeltaSyncClientConnect rqSyncDownConnect:

                //-- Returns all timestamps requested with the list of ids 
                var setting = await App.Engine.Database.GetSettingsFromPaymentProcessor();
                // Same token test as the connect request above: presence of TokenName as a key is
                // the only condition.
                var ret = setting.ContainsKey(rqSyncDownConnect.TokenName);

                if (ret)
                {
                    response.Result = MobileServerRequestResult.Accepted;
                    // Positions are fixed: [0] is the NickName and [1] to [29] are JSON strings in
                    // exactly this order, each awaited one after another. ShootersList feeds three
                    // of the lookups. Inserting or removing an entry shifts every later index the
                    // client reads.
                    response.Parameters =
                    [
                        App.Engine.ComputerSettings.NickName,
                        JsonConvert.SerializeObject(await App.Engine.Database.GetShooterDataModel(rqSyncDownConnect)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetMemberChangedDateFromUsers(rqSyncDownConnect.ShootersList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetAttendance(rqSyncDownConnect.AttendanceList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetCaliber(rqSyncDownConnect.CaliberList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetCaliberType(rqSyncDownConnect.CaliberTypeList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetAmmunitionsCategory(rqSyncDownConnect.AmmunitionsCategoryList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetAmmunition(rqSyncDownConnect.AmmunitionList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetWalletTransactionHistory(rqSyncDownConnect.WalletTransactionList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetSalesDataHistory(rqSyncDownConnect.SalesHistoryList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetAttendanceHistory(rqSyncDownConnect.AttendanceHistoryList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetAttendanceActivityLatest(rqSyncDownConnect.ShootersList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetShootingStatusType(rqSyncDownConnect.ShootingStatusTypeList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetMemberCategories(rqSyncDownConnect.MemberCategoryList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetTargets(rqSyncDownConnect.TargetsList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetUserRoles(rqSyncDownConnect.UserRolesList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetWeaponsCategory(rqSyncDownConnect.WeaponsCategoryList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetSytarexResults(rqSyncDownConnect.SytarexResultsList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetWeaponTypes(rqSyncDownConnect.WeaponTypesList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetUserTagTypes(rqSyncDownConnect.UserTagTypesList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetUserTags(rqSyncDownConnect.UserTagsList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetWeapons(rqSyncDownConnect.WeaponsList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetCanteenItem(rqSyncDownConnect.CanteenItemList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetIntroduceeRegister(rqSyncDownConnect.ShootersList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetWeaponsHandoutHistory(rqSyncDownConnect.WeaponHandoutHistoryList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetSytarexTypes(rqSyncDownConnect.SytarexTypesList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetSytarexCode(rqSyncDownConnect.SytarexCardsReadList)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetSetting()),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetUserSettings(rqSyncDownConnect)),
                        JsonConvert.SerializeObject(await App.Engine.Database.GetTrainingManagerPublications(rqSyncDownConnect))
                    ];
                }
                else
                {
                    // A missing token returns no data at all, only this message.
                    response.Result = MobileServerRequestResult.Error;
                    response.Parameters = ["Token does not exist."];
                }

                break;

            case RequestDeltaSyncUploadChanges rqDeltaSyncUploadChanges:

                // The upload carries its payload as an encrypted string in Parameters[0], so the
                // array must hold at least one element.
                var data = rqDeltaSyncUploadChanges.Parameters[0];
                // The decryptor is keyed with the shared communications password and the request's
                // IncludeCryptoKey flag, so both ends must agree on both for the text to decrypt.
                var json = new Database.Transmission(App.Engine.CommunicationsPassword,
                    rqDeltaSyncUploadChanges.IncludeCryptoKey).DecryptStringFromSource(data);

                // DeserializeObject gives null when the decrypted text is the JSON literal null,
                // which is answered below as a bare Error with no message.
                var receivedData =  JsonConvert.DeserializeObject<SynchronisedCollections>(json);

                if(receivedData == null)
                {
                    response.Result = MobileServerRequestResult.Error;
                }
                else
                {
                    // All tables are updated in one call that returns nine results; only the first
                    // five are sent back, and the other four are discarded.
                    var (sd, wth, ma, mh, ws, _, _, _, _) = await App.Engine.Database.UpdateChangesForAllTables(receivedData);

                    response.Result = MobileServerRequestResult.Accepted;
                    // The reply has twelve entries: the training-manager export built from the
                    // received changes, the five kept update results as JSON, and six empty
                    // strings, so clients reading by position always see the same length.
                    response.Parameters = 
                    [
                        await App.Engine.Database.CreateExportFileTrainingManager(receivedData),
                        JsonConvert.SerializeObject(sd),
                        JsonConvert.SerializeObject(wth),
                        JsonConvert.SerializeObject(ma),
                        JsonConvert.SerializeObject(mh),
                        JsonConvert.SerializeObject(ws),
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        string.Empty
                    ];
                }

                break;
            // Unknown request types fall through to a fixed Error message instead of throwing.
            default:
                response.Result = MobileServerRequestResult.Error;
                response.Parameters = ["Request not supported"];
                break;
        }

        // Every path reaches this return with Result set, so the caller never receives a response
        // whose Result was left unassigned by the switch.
        return response;
    }


}
