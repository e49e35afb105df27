/*
 * Serves sync requests that arrive over TCP. Each request body is decrypted, parsed as JSON into a
 * ClientServerRequest, and dispatched by its Request name. Names starting with ServerDeltaSyncData
 * each map to one database query. The result list is serialized to JSON, encrypted with Aes256
 * under LiteLockKey and Base64-encoded into the response's Data field. The response envelope
 * itself is plain JSON, handed to the injected communication service under the topic "Response_"
 * plus the request name. All other request names go to a second switch, where only GetMode
 * replies.
 */
namespace PrinoVex.Communication
{
    using PrinoVex.Communication.Models;
    using PrinoVex.Database.Models;
    using PrinoVex.LibraryOverrides.Security.Cryptography;
    using Newtonsoft.Json;

    /// <summary>
    /// The communication service passed to the primary constructor is captured and is the only way
    /// replies leave this class; it is used for every Send below.
    /// </summary>
    internal class DeltaSyncServer(CommunicationServiceBase communicationService)
    {
        /// <summary>
        /// Runs the whole cycle in order: decrypt, deserialize, build the envelope, dispatch, send.
        /// Exceptions from decryption, JSON parsing, date parsing or any database call are not
        /// caught here, so they propagate to the caller and no response is sent for that request.
        /// </summary>
        public async Task TcpServerRequestReceived(ParsedRequestData data)
        {
            // The last character of the body is dropped before decryption, so the body must be at
            // least one character long; for an empty body Length - 1 is -1 and Substring throws
            // ArgumentOutOfRangeException. The same key decrypts requests and encrypts outgoing
            // Data, so both ends must share it.
            string message = Aes256.Decrypt(data.RequestBody.Substring(0, data.RequestBody.Length - 1), Aes256.LiteLockKey);

            // A JSON literal null deserializes to null and is turned into an exception here;
            // malformed JSON throws from JsonConvert itself.
            ClientServerRequest syncInfo = JsonConvert.DeserializeObject<ClientServerRequest>(message) ?? throw new Exception("De request van de client is ongeldig.");
            // Completed starts false and is set true only by a branch that produced data, so any
            // path that does not set it reports failure. RequestId and LaunchId are copied from
            // the request so the reply carries the same identifiers.
            ClientServerRequestResponse response = new()
            {
                Completed = false,
                RequestId = syncInfo.RequestId,
                LaunchId = syncInfo.LaunchId
            };

            // The prefix check separates the sync family from other requests, but the inner switch
            // still matches the full name exactly, so for example "ServerDeltaSyncDataFoo" passes
            // this check and lands in default.
            if (syncInfo.Request.StartsWith("ServerDeltaSyncData"))
            {
                switch (syncInfo.Request)
                {
                    case "ServerDeltaSyncDataMembers":
                        {
                            // Only this case reads syncInfo.Data, parsed with DateTime.Parse under
                            // the current culture; a null or unparseable value throws before any
                            // query runs. The query yields one entry per changed member, whose
                            // MemberRowGuid is then used to load the full record.
                            List<MemberChangedDateResponse> membersData = await App.Engine.Database.GetMembersChangedDataFromDate(DateTime.Parse(syncInfo.Data));
                            List<ShooterDataModel> members = [];

                            // Each member is loaded one await at a time, so N changed members cost
                            // N+1 database calls, and the output list keeps the order of
                            // membersData.
                            foreach (MemberChangedDateResponse member in membersData)
                            {
                                ShooterDataModel response2 = await App.Engine.Database.GetMemberDataByMemberGuid(member.MemberRowGuid);

                                members.Add(response2);
                            }

                            response.Completed = true;
                            // The payload goes through three steps, list to JSON, JSON to
                            // encrypted bytes, bytes to Base64 text, so it fits in the string Data
                            // field. An empty change set still yields an encrypted, encoded "[]".
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(members), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataMemberCategories":
                        {
                            // This and every following sync case call a parameterless query, so
                            // they return the whole table regardless of the date the client sent;
                            // the bodies differ only in the query and the list type.
                            List<MemberCategories> list = await App.Engine.Database.GetMemberCategories();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataUserRoles":
                        {
                            List<UserRoles> list2 = await App.Engine.Database.GetUserRoles();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list2), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataWeaponCategories":
                        {
                            List<WeaponCategory> list3 = await App.Engine.Database.GetWeaponCategories();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list3), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataWeaponTypes":
                        {
                            List<WeaponTypes> list4 = await App.Engine.Database.GetWeaponTypes();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list4), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataCaliberTypes":
                        {
                            List<CaliberTypes> list5 = await App.Engine.Database.GetCaliberTypes();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list5), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataCalibers":
                        {
                            List<Caliber> list6 = await App.Engine.Database.GetCalibers();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list6), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataWeapons":
                        {
                            List<Weapons> list7 = await App.Engine.Database.GetWeapons();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list7), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataWeaponsHandoutHistory":
                        {
                            List<WeaponsHandoutHistory> list8 = await App.Engine.Database.GetWeaponsHandoutHistory();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list8), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataUserTags":
                        {
                            List<UserTags> list9 = await App.Engine.Database.GetUserTags();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list9), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataUserTagTypes":
                        {
                            List<UserTagTypes> list10 = await App.Engine.Database.GetUserTagTypes();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list10), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataSettings":
                        {
                            List<Setting> list11 = await App.Engine.Database.GetSettings();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list11), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataUserSettings":
                        {
                            List<UserSettings> list12 = await App.Engine.Database.GetUsersSettings();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list12), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataSytarexCards":
                        {
                            List<SytarexCards> list13 = await App.Engine.Database.GetSytarexCards();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list13), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataSytarexResults":
                        {
                            List<SytarexResults> list14 = await App.Engine.Database.GetSytarexResults();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list14), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataSytarexTypes":
                        {
                            List<SytarexTypes> list15 = await App.Engine.Database.GetSytarexTypes();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list15), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataCanteenItems":
                        {
                            List<CanteenItems> list16 = await App.Engine.Database.GetCanteenItems();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list16), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataWalletTransactionHistory":
                        {
                            List<WalletTransactionHistory> list17 = await App.Engine.Database.GetWalletTransactionHistory();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list17), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataAmmunitionCategories":
                        {
                            List<AmmunitionCategories> list18 = await App.Engine.Database.GetAmmunitionCategories();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list18), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataAmmunition":
                        {
                            List<Ammunition> list19 = await App.Engine.Database.GetAmmunition();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list19), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataAttendanceStatusTypes":
                        {
                            List<AttendanceStatusType> list20 = await App.Engine.Database.GetAttendanceStatusTypes();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list20), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataAttendance":
                        {
                            List<Attendance> list21 = await App.Engine.Database.GetAttendance();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list21), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataAttendanceHistory":
                        {
                            List<AttendanceHistory> list22 = await App.Engine.Database.GetAttendanceHistory();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list22), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataTargets":
                        {
                            List<Target> list23 = await App.Engine.Database.GetTargets();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list23), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataSalesDataHistory":
                        {
                            List<SalesDataHistory> list24 = await App.Engine.Database.GetSalesDataHistory();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list24), Aes256.LiteLockKey));
                            break;
                        }
                    case "ServerDeltaSyncDataIntroduceeRegister":
                        {
                            List<IntroduceeRegister> list25 = await App.Engine.Database.GetIntroduceeRegister();

                            response.Completed = true;
                            response.Data = Convert.ToBase64String(Aes256.Encrypt(JsonConvert.SerializeObject(list25), Aes256.LiteLockKey));
                            break;
                        }
                    // Unknown names under the sync prefix still get a reply, with Completed false
                    // and a plain, unencrypted marker string in Data instead of Base64 ciphertext.
                    default:
                        {
                            response.Completed = false;
                            response.Data = "RequestIsNotValid";
                            break;
                        }
                }

                // Runs once for every sync request, including the default case. The topic echoes
                // the request name, so "ServerDeltaSyncDataWeapons" is answered on
                // "Response_ServerDeltaSyncDataWeapons". The envelope is serialized as plain JSON,
                // with only Data encrypted.
                communicationService.Send(JsonConvert.SerializeObject(response), "Response_" + syncInfo.Request);
            }
            else
            {
                // Outside the sync prefix only GetMode calls Send; GetMembers and any unmatched
                // name return without a reply, so the client receives nothing for them.
                switch (syncInfo.Request)
                {
                    case "GetMembers":
                        {
                            break;
                        }
                    case "GetMode":
                        {
                            response.Completed = true;
                            response.Completed = true;
                            // Reads the stored WorkMode preference with 0 as fallback and
                            // serializes the integer, so a mode of 2 becomes the string "2".
                            // Unlike the sync branch, this Data is neither encrypted nor
                            // Base64-encoded.
                            response.Data = JsonConvert.SerializeObject(Preferences.Get("WorkMode", 0));

                            // The send sits inside the case because this switch has no shared send
                            // after it; the topic here is "Response_GetMode".
                            communicationService.Send(JsonConvert.SerializeObject(response), "Response_" + syncInfo.Request);
                            break;
                        }
                }
            }
        }
    }
}
