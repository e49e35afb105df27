/*
 * Answers a client's delta-sync request for one table: the request JSON is deserialized, two
 * "true" acknowledgements are sent, and then a ClientServerRequestResponse carrying that table's
 * rows as a JSON string is sent. Which rows go out depends on TableId: member and attendance
 * tables are filtered by the client's LastSync time, ledger and handout tables by its LastRowId,
 * and the remaining lookup tables are sent whole. Each payload is serialized twice, first the rows
 * into Data and then the whole response, so the client must decode Data as a second JSON document.
 * Every failure ends in the catch block, which logs and returns without replying further.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Services;
using Newtonsoft.Json;
using System.Net.Sockets;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Declares no fields, so RequestSynchronizate keeps no state of its own between calls.
    /// </summary>
    internal class DeltaSyncServer
    {
        /// <summary>
        /// Takes the raw JSON of a RequestDeltaSyncClientConnect and returns a Task, so a caller
        /// that awaits it sees completion only after the last send; exceptions never reach that
        /// caller because the catch swallows them.
        /// </summary>
        async Task RequestSynchronizate(string data)
        {
            try
            {
                // If data is the JSON literal null, DeserializeObject yields null and the next
                // property access throws, landing in the catch before anything is sent; malformed
                // JSON throws here with the same outcome.
                var clientConnect = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(data);

                // Table ByDate
                {
                    // Built and sent before TableId is examined, so the client gets this
                    // acknowledgement for any TableId, including one that no case below handles.
                    var response = new ClientServerRequestResponse
                    {
                        Request = clientConnect.Request,
                        Data = "true",
                    };

                    // The second argument to Send is "Response_" joined to the client's Request
                    // string, so a Request of "Sync" gives "Response_Sync".
                    Send(JsonConvert.SerializeObject(response), "Response_" + clientConnect.Request);
                }


                //Table ByID
                {
                    var response = new ClientServerRequestResponse
                    {
                        Request = clientConnect.Request,
                        Data = "true",
                    };

                    // A second, identical acknowledgement goes out with the same second argument,
                    // so the client receives two "true" responses before the payload and must not
                    // treat the first one as the data.
                    Send(JsonConvert.SerializeObject(response), "Response_" + clientConnect.Request);
                }


                //Table Own
                var request = new ClientServerRequest
                {
                    Request = "Synchronizate",
                    Data = "",
                };

                // Shared by every case below: only Data is filled in per table, while Request
                // stays "Synchronizate" and Value stays -1. If TableId matches no case, this
                // object is never sent and the reply ends after the two acknowledgements.
                var response_2 = new ClientServerRequestResponse
                {
                    Request = request.Request,
                    Data = "",
                    Value = -1,
                };

                switch (clientConnect.TableId)
                {
                    // Settings replies at once with Data left as the empty string, so the client
                    // gets a response that carries no rows.
                    case (int)EDeltaSyncTableIdForApp.Settings:
                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;


                    // BY DATE
                    case (int)EDeltaSyncTableIdForApp.Shooters:
                        {
                            // Both tasks are created before either is awaited, so the member and
                            // field-hand queries can overlap instead of running strictly one after
                            // the other.
                            var async_shooters = ShooterDataService.GetShooterModelListChangedOrNewAsync(clientConnect.LastSync);
                            var async_fieldhands = ShooterDataService.GetFieldHandModelListChangedOrNewAsync(clientConnect.LastSync);

                            var shooters = await async_shooters;
                            var fieldhands = await async_fieldhands;

                            List<MemberChangedDateResponse> data_list = new();

                            // Both calls receive the same data_list, members first and field hands
                            // second, and that single list is serialized as Data; if nothing ends
                            // up in it, Data becomes "[]".
                            await MemberChangedDateResponse.Create(EMembershipFilterType.Member, shooters, data_list);
                            await MemberChangedDateResponse.Create(EMembershipFilterType.FieldHand, fieldhands, data_list);

                            response_2.Data = JsonConvert.SerializeObject(data_list);
                        }

                        // Sits outside the braces but inside the case, so it runs only after both
                        // awaits and the serialization have finished.
                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.ShootersUpdated:
                        {
                            // Same as the Shooters case but with the cutoff moved two minutes
                            // earlier: a LastSync of 10:00:00 queries from 09:58:00, so a row
                            // changed at 09:59 is included even if an earlier sync already
                            // delivered it, and the client may receive it twice.
                            var async_shooters = ShooterDataService.GetShooterModelListChangedOrNewAsync(clientConnect.LastSync.Subtract(TimeSpan.FromMinutes(2))); // We want to make sure already existing members are updated when their value change.
                            var async_fieldhands = ShooterDataService.GetFieldHandModelListChangedOrNewAsync(clientConnect.LastSync.Subtract(TimeSpan.FromMinutes(2)));

                            var shooters = await async_shooters;
                            var fieldhands = await async_fieldhands;

                            List<MemberChangedDateResponse> data_list = new();

                            await MemberChangedDateResponse.Create(EMembershipFilterType.Member, shooters, data_list);
                            await MemberChangedDateResponse.Create(EMembershipFilterType.FieldHand, fieldhands, data_list);

                            response_2.Data = JsonConvert.SerializeObject(data_list);
                        }

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    // Both attendance ids share one query keyed on LastSync with no two-minute
                    // overlap, so for the same cutoff they return the same rows.
                    case (int)EDeltaSyncTableIdForApp.AttendancesUpdated:
                    case (int)EDeltaSyncTableIdForApp.Attendances:
                        var attendances = await AttendanceDataService.GetAttendanceChangedOrNewAsync(clientConnect.LastSync);
                        response_2.Data = JsonConvert.SerializeObject(attendances);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    // This and the other cases that call GetListAsync or GetAllAsync pass no
                    // cutoff, so LastSync and LastRowId are ignored and the full table is sent on
                    // every request, whatever the client already holds.
                    case (int)EDeltaSyncTableIdForApp.Calibers:
                        var calibers = await CaliberDataService.GetListAsync();
                        response_2.Data = JsonConvert.SerializeObject(calibers);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.CaliberTypes:
                        var caliberTypes = await CaliberTypesDataService.GetListAsync();
                        response_2.Data = JsonConvert.SerializeObject(caliberTypes);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.AmmunitionCategories:
                        var ammoCat = await AmmunitionCategoriesDataService.GetListAsync();
                        response_2.Data = JsonConvert.SerializeObject(ammoCat);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.Ammunition:
                        var ammo = await AmmunitionDataService.GetListAsync();
                        response_2.Data = JsonConvert.SerializeObject(ammo);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.WalletLedgers:
                    case (int)EDeltaSyncTableIdForApp.WalletLedgersUpdated:
                        // Ledger tables are keyed on LastRowId rather than on time; the plain and
                        // Updated ids run the identical query, so a client asking for either gets
                        // the same rows.
                        var walletLedger = await WalletTransactionHistoryDataService.GetRowIdEqualGreaterAsync(clientConnect.LastRowId);
                        response_2.Data = JsonConvert.SerializeObject(walletLedger);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.SalesLedgers:
                    case (int)EDeltaSyncTableIdForApp.SalesLedgersUpdated:
                        var salesLedger = await SalesTransactionHistoryDataService.GetRowIdEqualGreaterAsync(clientConnect.LastRowId);
                        response_2.Data = JsonConvert.SerializeObject(salesLedger);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.AttendanceLedgers:
                    case (int)EDeltaSyncTableIdForApp.AttendanceLedgersUpdated:
                        // Queried by LastRowId in the same way as the wallet and sales ledgers.
                        var attendanceLedger = await AttendanceHistoryDataService.GetRowIdEqualGreaterAsync(clientConnect.LastRowId);
                        response_2.Data = JsonConvert.SerializeObject(attendanceLedger);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + request.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.AttendanceStatusTypes:
                        var atttendanceStatusTypes = await AttendanceStatusTypesDataService.GetListAsync();
                        response_2.Data = JsonConvert.SerializeObject(atttendanceStatusTypes);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.MemberCategories:
                        var memberCategories = await MemberCategoriesDataService.GetListAsync();
                        response_2.Data = JsonConvert.SerializeObject(memberCategories);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.Targets:
                        var targets = await TargetDataService.GetListAsync();
                        response_2.Data = JsonConvert.SerializeObject(targets);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.UserRoles:
                        var userRoles = await UserRoleDataService.GetListAsync();
                        response_2.Data = JsonConvert.SerializeObject(userRoles);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.WeaponCategories:
                        var weaponCategories = await WeaponCategoryDataService.GetListAsync();
                        response_2.Data = JsonConvert.SerializeObject(weaponCategories);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.SytarexResults:
                        // SYTAREX results, card types and cards use GetAllAsync instead of
                        // GetListAsync, still without any cutoff.
                        var sytarexResults = await SYTAREXResultService.GetAllAsync();
                        response_2.Data = JsonConvert.SerializeObject(sytarexResults);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.WeaponTypes:
                        var weaponTypes = await WeaponTypesDataService.GetListAsync();
                        response_2.Data = JsonConvert.SerializeObject(weaponTypes);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.UserTagTypes:
                        var userTagTypes = await UserTagTypesDataService.GetListAsync();
                        response_2.Data = JsonConvert.SerializeObject(userTagTypes);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.UserTags:
                        var userTags = await UserTagsDataService.GetListAsync();
                        response_2.Data = JsonConvert.SerializeObject(userTags);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.Weapons:
                        var weapons = await WeaponDataService.GetListAsync();
                        response_2.Data = JsonConvert.SerializeObject(weapons);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.CanteenItems:
                        var canteenItems = await CanteenItemsDataService.GetListAsync();
                        response_2.Data = JsonConvert.SerializeObject(canteenItems);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.IntroduceeRegister:
                        var introducee = await IntroduceeRegisterDataService.GetListAsync();
                        response_2.Data = JsonConvert.SerializeObject(introducee);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + request.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.WeaponsHandoutHistory:
                        // Handout history is the only LastRowId table here that has a single id
                        // with no Updated twin case.
                        var wph = await WeaponsHandoutHistoryDataService.GetRowIdEqualGreaterAsync(clientConnect.LastRowId);
                        response_2.Data = JsonConvert.SerializeObject(wph);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.SytarexTypes:
                        var sytarexTypes = await SYTAREXCardTypesService.GetAllAsync();
                        response_2.Data = JsonConvert.SerializeObject(sytarexTypes);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.SytarexCards:
                        var sytarexCards = await SYTAREXCardsService.GetAllAsync();
                        response_2.Data = JsonConvert.SerializeObject(sytarexCards);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;

                    case (int)EDeltaSyncTableIdForApp.UserSettings:
                        var userSettings = await UserSettingsDataService.GetListAsync();
                        response_2.Data = JsonConvert.SerializeObject(userSettings);

                        Send(JsonConvert.SerializeObject(response_2), "Response_" + clientConnect.Request);
                        break;
                }
            }
            catch (Exception e)
            {
                // The exception is logged to standard error and not rethrown, so a failure after
                // the acknowledgements leaves the client holding them but no table response, and
                // the caller cannot tell the call failed.
                Console.Error.WriteLine($"DeltaSyncServer.RequestSynchronizate failed: {e}");
            }
        }
    }
}
