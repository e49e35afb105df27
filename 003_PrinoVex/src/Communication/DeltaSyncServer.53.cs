/*
 * Builds the reply to one delta-sync client request. It loads every table through
 * App.Engine.Database, decrypts and deserializes the client's connect payload, and looks up the
 * user-settings rows for the shooter GUID the client sent. When rows exist, the reply holds one
 * serialized entry per table, then a user-settings entry, shooter counts, the changed shooters
 * with their attendance rows, and every user-settings row. Otherwise it holds a single no-match
 * entry. Both paths end with an end-marker entry, and all entries are appended to cs_response.Data
 * in a fixed sequence, so an entry's position is part of what the client reads.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// Called with a request whose Data is encrypted with App.Engine.CommunicationsPassword.
        /// Nothing here catches exceptions, so a failed load, decryption or deserialization leaves
        /// this method by throwing, and no partial reply is returned.
        /// </summary>
        private async Task<ClientServerRequestResponse> ProcessRequest(ClientServerRequest cs_request)
        {
            // The reply is created with the same communications password that decrypts the request
            // below, so client and server must share that password.
            ClientServerRequestResponse cs_response = new(App.Engine.CommunicationsPassword);
            // The reply's RequestID echoes the request name with a fixed prefix; a request named
            // "Sync" gets the RequestID "Response_Sync".
            cs_response.RequestID = "Response_" + cs_request.Request;

            // Each table is loaded with a separate await, so the queries run one after another
            // rather than in parallel. All of them run before the client payload is decoded or
            // checked, and they run even when the client later turns out to have no user settings.
            var _Calibers = await App.Engine.Database.GetCalibersUnFiltered(this);
            var _CaliberTypes = await App.Engine.Database.GetCaliberTypesUnFiltered(this);
            var _AmmunitionCategories = await App.Engine.Database.GetAmmunitionCategoriesUnFiltered(this);
            var _Ammunition = await App.Engine.Database.GetAmmunitionUnFiltered(this);
            var _WalletTransactionHistory = await App.Engine.Database.GetWalletTransactionsHistoryUnFiltered(this);
            var _SalesDataHistory = await App.Engine.Database.GetSalesDataHistoryUnFiltered(this);
            var _AttendanceHistory = await App.Engine.Database.GetAttendanceHistoryUnFiltered(this);
            // These attendance rows are the ones matched to changed shooters by ShootersGUID
            // further down. They are also sent whole as their own table entry.
            var _Attendance = await App.Engine.Database.GetAttendanceRowsByAPILastQueriedDateTimeUnFilteredToPrinoVexServer(this);
            var _AttendanceStatusType = await App.Engine.Database.GetAttendanceStatusTypeUnFiltered(this);

            var _MemberCategories = await App.Engine.Database.GetMemberCategoriesUnFiltered(this);
            var _Targets = await App.Engine.Database.GetTargetsUnFiltered(this);
            var _Roles = await App.Engine.Database.GetRolesUnFiltered(this);
            var _WeaponCategories = await App.Engine.Database.GetWeaponCategoriesUnFiltered(this);

            var _SytarexResultHistory = await App.Engine.Database.GetSytarexResultsHistoryUnFiltered(this);
            var _WeaponTypes = await App.Engine.Database.GetWeaponTypesUnFiltered(this);
            var _UserTagTypes = await App.Engine.Database.GetUserTagTypesUnFiltered(this);
            var _UserTags = await App.Engine.Database.GetUserTagsUnFiltered(this);
            var _WeaponsData = await App.Engine.Database.GetWeaponsUnFiltered(this);
            var _CanteenItems = await App.Engine.Database.GetCanteenItemsUnFiltered(this);
            var _IntroduceeRegister = await App.Engine.Database.GetIntroduceeRegisterUnFiltered(this);
            var _WeaponsHandout = await App.Engine.Database.GetWeaponsHandoutHistoryUnFiltered(this);
            var _SytarexTypes = await App.Engine.Database.GetSytarexTypesUnfiltered(this);
            var _SytarexCardStatus = await App.Engine.Database.GetSytarexCardStatusUnfiltered(this);
            var _Settings = await App.Engine.Database.GetSettingsUnfiltered(this);

            // _Shooters drives the three loops below: the counting pass, the pass that sends
            // changed shooter records, and the pass that sends their attendance rows.
            var _Shooters = await App.Engine.Database.GetMembersUnFiltered(this);
            var _MemberChangedDateResponse = await App.Engine.Database.GetMembersMaskChangedDateUnTouched(this);

            // The client's connect data is decrypted with the communications password and then
            // deserialized from JSON. If the JSON is the literal null, clientConnect is null and
            // the first property access below throws.
            RequestDeltaSyncClientConnect clientConnect = JsonSerializer.Deserialize<RequestDeltaSyncClientConnect>(
                EncryptAndDecrypt.Decrypt(
                    cs_request.Data
                    , App.Engine.CommunicationsPassword));

            // Every debug log in this method is guarded by IsEnabled, so no arguments are
            // formatted or boxed when Debug logging is off.
            if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
                _Log.LogDebug(">>> Trying to decode key <FirstName> [{FirstName}]", clientConnect.FirstName);
            if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
                _Log.LogDebug(">>> Trying to decode key <LastName> [{LastName}]", clientConnect.LastName);
            if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
                _Log.LogDebug(">>> Trying to decode key <GetShooterGUID> [{GetShooterGUID}]", clientConnect.GetShooterGUID);
            if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
                _Log.LogDebug(">>> Trying to decode key <APILastQueriedDateTime>[{APILastQueriedDateTime}]", clientConnect.APILastQueriedDateTime);
            if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
                _Log.LogDebug(">>> Trying to decode key <LastQRCodeDecoded>      [N/A]");

            // The user settings are looked up by the GUID the client sent. Whether any rows come
            // back is the single test that decides between the full data reply and the no-match
            // reply.
            var _UserSettings = await App.Engine.Database.GetUserSettingsUnFiltered(this,clientConnect.GetShooterGUID);

            // The table entries are only added when the client's GUID matched at least one
            // user-settings row. A no-match reply therefore carries just the no-match entry and
            // the end marker.
            if (_UserSettings.Count > 0)
            {
            // Every table entry has the same Response, LastControlDatetime and Action, and only
            // Data tells them apart. Nothing in an entry names its table, so the order of the
            // AddLast calls from here on defines which table sits at which position. Reordering or
            // inserting entries changes what the client finds at each position. The CRC32 field
            // receives the same ToJsonNSAM2 output as Data, produced by a second serialization of
            // the same list.
            ClientServerResponse response_Calibers = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_Calibers).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_Calibers).ToJsonNSAM2()
            };
            // Entries go to the end of cs_response.Data, so they keep the order in which they are
            // added.
            cs_response.Data.AddLast(response_Calibers);

            ClientServerResponse response_CaliberTypes = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_CaliberTypes).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_CaliberTypes).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_CaliberTypes);

            ClientServerResponse response_AmmunitionCategories = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_AmmunitionCategories).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_AmmunitionCategories).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_AmmunitionCategories);
            
            ClientServerResponse response_Ammunition = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_Ammunition).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_Ammunition).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_Ammunition);
            
            ClientServerResponse response_WalletTransactionHistory = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_WalletTransactionHistory).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_WalletTransactionHistory).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_WalletTransactionHistory);

            
            ClientServerResponse response_SalesDataHistory = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_SalesDataHistory).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_SalesDataHistory).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_SalesDataHistory);
            
            // This log and the one below report the row counts of the two attendance lists as they
            // are packed, together with the client's first name.
            if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
                _Log.LogDebug("Adding {HistoryCount} lines of Attendance history to packet for client [{SenderFirstName}].",
                _AttendanceHistory.Count, clientConnect.FirstName);
            // Attendance history is sent whole here. The per-shooter attendance entries further
            // down come from _Attendance, not from this list.
            ClientServerResponse response_AttendanceHistory = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_AttendanceHistory).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_AttendanceHistory).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_AttendanceHistory);

            if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
                _Log.LogDebug("Adding {AttendanceCount} lines of Attendance data to packet for client [{SenderFirstName}].",
                _Attendance.Count, clientConnect.FirstName);
            // The full _Attendance list is sent here as a single entry. Some of the same rows are
            // sent again one by one for changed shooters further down.
            ClientServerResponse response_Attendance = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_Attendance).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_Attendance).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_Attendance);
            
            ClientServerResponse response_AttendanceStatusType = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_AttendanceStatusType).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_AttendanceStatusType).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_AttendanceStatusType);
            
            ClientServerResponse response_MemberCategories = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_MemberCategories).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_MemberCategories).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_MemberCategories);
            
            ClientServerResponse response_Targets = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_Targets).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_Targets).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_Targets);

            ClientServerResponse response_Roles = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_Roles).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_Roles).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_Roles);
            
            ClientServerResponse response_WeaponCategories = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_WeaponCategories).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_WeaponCategories).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_WeaponCategories);

            
            // The table entries continue in the same fixed shape. Each one serializes its whole
            // list, including when the list is empty.
            ClientServerResponse response_SytarexResultHistory = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_SytarexResultHistory).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_SytarexResultHistory).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_SytarexResultHistory);
            
            ClientServerResponse response_WeaponTypes = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_WeaponTypes).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_WeaponTypes).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_WeaponTypes);
            
            ClientServerResponse response_UserTagTypes = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_UserTagTypes).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_UserTagTypes).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_UserTagTypes);

            ClientServerResponse response_UserTags = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_UserTags).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_UserTags).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_UserTags);

            
            ClientServerResponse response_WeaponsData = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_WeaponsData).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_WeaponsData).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_WeaponsData);
            
            ClientServerResponse response_CanteenItems = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_CanteenItems).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_CanteenItems).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_CanteenItems);
            
            ClientServerResponse response_IntroduceeRegister = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_IntroduceeRegister).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_IntroduceeRegister).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_IntroduceeRegister);
           
            ClientServerResponse response_WeaponsHandout = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_WeaponsHandout).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_WeaponsHandout).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_WeaponsHandout);

            
            ClientServerResponse response_SytarexTypes = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_SytarexTypes).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_SytarexTypes).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_SytarexTypes);

            ClientServerResponse response_SytarexCards = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_SytarexCardStatus).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_SytarexCardStatus).ToJsonNSAM2()
            };
            // The card-status list is the one added under the name response_SytarexCards.
            cs_response.Data.AddLast(response_SytarexCards);

            // The settings table entry is the last of the table entries and closes the first
            // block.
            ClientServerResponse response_Settings = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize(_Settings).ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_Settings).ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_Settings);
            }



            // This repeats the test from the first block. The table entries added above therefore
            // always come before the user-settings entry when the client is matched.
            if (_UserSettings.Count > 0)
            {
                // UserSettings response
                ClientServerResponse response = new()
                {
                    Response = clientConnect.Response,
                    LastControlDatetime = clientConnect.APILastQueriedDateTime,
                    Data = JsonSerializer.Serialize(_UserSettings[_UserSettings.Count - 1]).ToJsonNSAM2(),
                    Action = ClientServerResponse.ActionTypes.GET,
                    Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(
                        _UserSettings[_UserSettings.Count - 1].ShootersGUID
                        + _UserSettings[_UserSettings.Count - 1].MollieCustomerId
                        + _UserSettings[_UserSettings.Count - 1].Hash).ToJsonNSAM2(),
                    Auth_Token = MollieEncryption.Encrypt("My Current Auth="
                          + _UserSettings[_UserSettings.Count - 1].Username + " "
                          + MollieEncryption.Encrypt("a")
                          + MollieEncryption.Encrypt(_UserSettings[_UserSettings.Count - 1].Hash))
                };
                // Everything after this point is added only for a matched client.
                cs_response.Data.AddLast(response);



                // handled_n counts shooters whose GUID equals the client's GUID. memberUpdated_n
                // counts shooters changed since the client's last query. attendanceUpdated_n is
                // reused per shooter in the attendance pass below.
                int handled_n = 0;
                int memberUpdated_n = 0;
                int attendanceUpdated_n = 0;
                // This first pass only counts. The counts must be known before the shooter records
                // are added, because the count entries precede them in the reply.
                foreach (var shooter in _Shooters)
                {
                    // A match only affects logging: the logged-in shooter gets no different data
                    // from the others.
                    if (shooter.ShootersGUID == clientConnect.GetShooterGUID)
                    {
                        if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
                            _Log.LogDebug(">>>           Logged in as shooter-id: {0}",
                                shooter.ShootersGUID);
                        handled_n++;
                    }

                    // The comparison is strict, so a shooter whose MaskChangedDate equals the
                    // client's APILastQueriedDateTime counts as unchanged. The same test is
                    // repeated in the two loops below, and all three must stay identical or the
                    // count sent will not match the records that follow.
                    if (shooter.MaskChangedDate > clientConnect.APILastQueriedDateTime)
                    {
                        memberUpdated_n++;
                    }
                    // The progress line is written while handled_n is exactly 1. That covers the
                    // matching shooter and every later one until a second match. If the match is
                    // the 3rd of 10 shooters, shooters 3 to 10 are each logged as "1 of 10".
                    if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug) && handled_n == 1)
                        _Log.LogDebug(">>>           {0} of {1}: {2}",
                        handled_n, _Shooters.Count, shooter.LastName);
                }

                // The total number of shooters is sent first, whether or not they changed.
                ClientServerResponse response_MemberCount = new()
                {
                    Response = clientConnect.Response,
                    LastControlDatetime = clientConnect.LastQRCodeDecoded,
                    Data = JsonSerializer.Serialize(_Shooters.Count).ToJsonNSAM2(),
                    Action = ClientServerResponse.ActionTypes.GET,
                    Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(_Shooters.Count).ToJsonNSAM2()
                };
                cs_response.Data.AddLast(response_MemberCount);

                // Next comes the number of changed shooters, which tells the client how many
                // shooter record entries follow. Its LastControlDatetime is the client's
                // APILastQueriedDateTime.
                ClientServerResponse response1 = new()
                {
                    Response = clientConnect.Response,
                    LastControlDatetime = clientConnect.APILastQueriedDateTime,
                    Data = JsonSerializer.Serialize(memberUpdated_n).ToJsonNSAM2(),
                    Action = ClientServerResponse.ActionTypes.GET,
                    Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(memberUpdated_n).ToJsonNSAM2()
                };
                cs_response.Data.AddLast(response1);

                if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
                    _Log.LogDebug("Adding {MemberUpdatedCount} updated lines of member data to packet for client [{ClientFirstName}] since last query at [{ClientLastQueryDateTime}].",
                        memberUpdated_n, clientConnect.FirstName, clientConnect.APILastQueriedDateTime);
                // This second pass sends the full record of every changed shooter, in _Shooters
                // order. It produces exactly memberUpdated_n entries.
                foreach (var shooter in _Shooters)
                {
                    if (shooter.MaskChangedDate > clientConnect.APILastQueriedDateTime)
                    {
                        if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
                            _Log.LogDebug("Sending updated shooter data for <first> [{FirstName}]",
                            shooter.FirstName);
                        // Send the data that has changed in the Database table
                        ClientServerResponse response2 = new()
                        {
                            Response = clientConnect.Response,
                            LastControlDatetime = clientConnect.LastQRCodeDecoded,
                            Data = JsonSerializer.Serialize(shooter).ToJsonNSAM2(),
                            Action = ClientServerResponse.ActionTypes.GET,
                            Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(shooter).ToJsonNSAM2()
                        };
                        cs_response.Data.AddLast(response2);

                        // The debt log runs only for changed shooters with a positive Debtor
                        // value.
                        if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug) && shooter.Debtor > 0)
                            _Log.LogDebug("Account for [{DebtorFirstName}] is in debt [{DebtorAccount}].",
                                shooter.FirstName, shooter.Debtor);
                    }
                }

                // This third pass walks the changed shooters in the same order again. For each one
                // it sends an attendance count entry followed by that shooter's attendance rows.
                // With shooter A having 3 matching rows and shooter B none, the entries are "3",
                // A's three rows, then "0".
                foreach (var shooter in _Shooters)
                {
                    if (shooter.MaskChangedDate > clientConnect.APILastQueriedDateTime)
                    {
                        // The counter is reset for each changed shooter, so every count covers
                        // only that shooter's rows.
                        attendanceUpdated_n = 0;
                        // _Attendance is scanned twice per changed shooter: once here to count and
                        // once below to send. The count entry must precede the rows it describes.
                        foreach (var attendance in _Attendance)
                        {
                            if (attendance.ShootersGUID == shooter.ShootersGUID)
                            {
                                attendanceUpdated_n++;
                            }
                        }

                        // The per-shooter count uses APILastQueriedDateTime as its
                        // LastControlDatetime, while the attendance rows themselves use
                        // LastQRCodeDecoded.
                        ClientServerResponse response3 = new()
                        {
                            Response = clientConnect.Response,
                            LastControlDatetime = clientConnect.APILastQueriedDateTime,
                            Data = JsonSerializer.Serialize(attendanceUpdated_n).ToJsonNSAM2(),
                            Action = ClientServerResponse.ActionTypes.GET,
                            Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(attendanceUpdated_n).ToJsonNSAM2()
                        };
                        cs_response.Data.AddLast(response3);

                        // Rows are matched by ShootersGUID in _Attendance order. A shooter with no
                        // rows gets a count of 0 and no row entries.
                        foreach (var attendance in _Attendance)
                        {
                            if (attendance.ShootersGUID == shooter.ShootersGUID)
                            {
                                ClientServerResponse response4 = new()
                                {
                                    Response = clientConnect.Response,
                                    LastControlDatetime = clientConnect.LastQRCodeDecoded,
                                    Data = JsonSerializer.Serialize(attendance).ToJsonNSAM2(),
                                    Action = ClientServerResponse.ActionTypes.GET,
                                    Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(attendance).ToJsonNSAM2()
                                };
                                cs_response.Data.AddLast(response4);
                            }
                        }

                    }
                }


                // UserSettings updated responses
                if (_UserSettings.Count > 0)
                {
                    // Every user-settings row is appended here, including the last row that was
                    // already sent as the first user-settings entry above.
                    for (int i = 0; i < _UserSettings.Count; i++)
                    {
                        // memberUpdated_n was already serialized into response1, so this increment
                        // does not change the count sent to the client.
                        ++memberUpdated_n;
                        if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
                            _Log.LogDebug("Adding updated shooter data for <first> [{FirstName}]",
                            _UserSettings[i].Username);
                        // Send the data that has changed in the Database table
                        ClientServerResponse response2 = new()
                        {
                            Response = clientConnect.Response,
                            LastControlDatetime = clientConnect.LastQRCodeDecoded,
                            Data = JsonSerializer.Serialize(_UserSettings[i]).ToJsonNSAM2(),
                            Action = ClientServerResponse.ActionTypes.GET,
                            Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize(
                                _UserSettings[_UserSettings.Count - 1].ShootersGUID
                                + _UserSettings[_UserSettings.Count - 1].MollieCustomerId
                                + _UserSettings[_UserSettings.Count - 1].Hash).ToJsonNSAM2()
                        };
                        cs_response.Data.AddLast(response2);
                    }
                }
            }
            else
            {
                // UserSettings response
                if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
                    _Log.LogDebug("Tried to decode key <Authentication> [{FirstName}], [{LastName}], [{GetShooterGUID}] could not be authenticated.", clientConnect.FirstName, clientConnect.LastName, clientConnect.GetShooterGUID);
                // The no-match entry echoes the first name, last name and GUID the client sent.
                // Its CRC32 field is the serialized constant "POST", and its auth token is empty.
                ClientServerResponse response = new()
                {
                    Response = clientConnect.Response,
                    LastControlDatetime = clientConnect.APILastQueriedDateTime,
                    Data = JsonSerializer.Serialize("No matches found for [" + clientConnect.FirstName + "], [" + clientConnect.LastName + "], [" + clientConnect.GetShooterGUID + "]"
                    ).ToJsonNSAM2(),
                    Action = ClientServerResponse.ActionTypes.GET,
                    Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize("POST").ToJsonNSAM2(),
                    Auth_Token = ""
                };
                cs_response.Data.AddLast(response);
            }

            // The end-marker entry is added on both paths, so every reply ends with it, even a
            // no-match reply.
            ClientServerResponse response_EOF = new()
            {
                Response = clientConnect.Response,
                LastControlDatetime = clientConnect.LastQRCodeDecoded,
                Data = JsonSerializer.Serialize("//EOF").ToJsonNSAM2(),
                Action = ClientServerResponse.ActionTypes.GET,
                Response_from_server_CRC32_on_incoming_data = JsonSerializer.Serialize("//EOF").ToJsonNSAM2()
            };
            cs_response.Data.AddLast(response_EOF);

            // The returned reply holds the entries in exactly the order they were appended above.
            return cs_response;
        }
    }
}
