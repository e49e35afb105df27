/*
 * Serves the read side of a delta-sync exchange over HTTP. Each request body is an XML
 * client-connect message carrying an access token, an opcode and a last-update timestamp. Once the
 * token matches the server's token, the opcode selects one LorroLorDatabase query, or a small
 * group of queries, whose result is serialized back to XML and sent as a UTF-8 body with status
 * 200. A wrong token closes the response without writing a body, and an unrecognised opcode yields
 * an empty 200 response. Failures while reading, querying or writing are logged through
 * Debug.WriteException, and the response is then closed.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using System.Net;
using System.Text;

namespace PrinoVex.Communication;

internal partial class DeltaSyncServer
{
    /// <summary>
    /// Runs once per accepted listener context. Because it is async void, callers can neither await
    /// it nor observe its exceptions, so the try/catch inside the lambda is what handles failures
    /// from the body read onward.
    /// </summary>
    private async void ProcessClientRequests(HttpListenerContext httpContext)
    {
        // Task.Run moves the whole exchange onto a thread-pool thread, so the caller gets control
        // back at this await while the request is read, queried and answered.
        await Task.Run(async () =>
        {
            HttpListenerResponse httpResponse = httpContext.Response;
            HttpListenerRequest httpRequest = httpContext.Request;
            RequestDeltaSyncClientConnect clientConnect = null;
            try
            {
                // The body is decoded with the encoding the request declares rather than a fixed
                // one.
                Stream requestStream = httpRequest.InputStream;
                System.Text.Encoding encoding = httpRequest.ContentEncoding;
                System.IO.StreamReader streamReader = new System.IO.StreamReader(requestStream, encoding);

                // The whole body is read into one string before parsing, so the message must
                // arrive as a single complete XML document.
                string xmlRequest = streamReader.ReadToEnd();

                clientConnect = Serialization.ConvertFromXML<RequestDeltaSyncClientConnect>(xmlRequest);
                // Only a successfully deserialized message goes on to the token check and
                // dispatch.
                if (clientConnect != null)
                {

                    // String Equals is an ordinal, case-sensitive comparison. A null AccessToken
                    // throws here, and the catch logs it and closes the response.
                    if (!clientConnect.AccessToken.Equals(lorroLorAccessToken))
                    {
                        // Closing with nothing written ends the exchange before any database
                        // access happens.
                        httpContext.Response.Close();
                        return;
                    }
                    // Buffering the encoded body first makes its exact byte length known before
                    // the headers are set.
                    using var ms = new System.IO.MemoryStream();

                    // The empty default means an opcode no case matches, or a CHD date that fails
                    // to parse, is answered with a zero-length body and status 200.
                    string response = "";
                    // Opcodes are matched as exact, case-sensitive strings, and each case replaces
                    // response with one XML document.
                    switch (clientConnect.Opcode)
                    {
                        case "INC":

                            // Introducee register
                            {
                                // The query receives mUserRoles, the same value the SYS case sends
                                // to clients under the UserRole key.
                                List<IntroduceeRegister> introduceeRegisters = await LorroLorDatabase.GetIntroduceeRegistersAsync(mUserRoles);
                                response = Serialization.ConvertToXML(introduceeRegisters);
                            }
                            break;
                        case "ACC":

                            // Accounts
                            {
                                // One query fetches all members, and the loop below then adds one
                                // history query per member. For example, 40 members cost 41
                                // database calls.
                                List<ShooterDataModel> shooterModels = await LorroLorDatabase.GetShooterModelsAsync();
                                foreach (ShooterDataModel shooterModel in shooterModels)
                                {
                                    // DateTimeLastUpdate is passed here as the raw string, whereas
                                    // CHD parses it first.
                                    IList<string> dateTimeHistory = await LorroLorDatabase.GetHistoryForMemberAsync(shooterModel.MemberId, clientConnect.DateTimeLastUpdate);
                                    // Each model's DateTimesChanged is overwritten before
                                    // serialization, so it carries only the history returned for
                                    // this request.
                                    shooterModel.DateTimesChanged = dateTimeHistory;
                                }

                                response = Serialization.ConvertToXML(shooterModels);
                            }
                            break;
                        case "CHD":

                            // Get Changes By Date
                            {
                                DateTime rslt = DateTime.MinValue;
                                // TryParse uses the server's current culture, so client and server
                                // must agree on the timestamp format. An unparseable value leaves
                                // response empty.
                                if (DateTime.TryParse(clientConnect.DateTimeLastUpdate, out rslt))
                                {
                                    List<MemberChangedDateResponse> memberChangedResponses = await LorroLorDatabase.GetMembersModifiedAfterAsync(rslt);
                                    response = Serialization.ConvertToXML(memberChangedResponses);
                                }
                            }
                            break;
                        case "ATT":

                            // Attendance
                            {
                                // This is the same attendance query that HIS also runs.
                                List<Attendance> attendances = await LorroLorDatabase.GetLocalAttendancesAsync();
                                response = Serialization.ConvertToXML(attendances);
                            }
                            break;
                        // Calibers
                        case "CA1":
                            {
                                List<Caliber> calibers = await LorroLorDatabase.GetCaliberDataModelsAsync();

                                response = Serialization.ConvertToXML(calibers);
                            }
                            break;
                        // Caliber Types
                        case "CA2":
                            {
                                List<CaliberTypes> caliberTypes = await LorroLorDatabase.GetCaliberTypesAsync();

                                response = Serialization.ConvertToXML(caliberTypes);
                            }
                            break;
                        case "CAT":

                            // AmmunitionCategories
                            {
                                List<AmmunitionCategories> ammunitionCats = await LorroLorDatabase.GetAmmunitionCategoriesAsync();
                                response = Serialization.ConvertToXML(ammunitionCats);
                            }
                            break;
                        case "AMM":

                            // Ammunition
                            {
                                List<Ammunition> ammunitions = await LorroLorDatabase.GetAmmunitionAsync();
                                response = Serialization.ConvertToXML(ammunitions);
                            }
                            break;
                        case "HIS":

                            // History
                            {
                                // HIS runs five queries in sequence and packs all of them into a
                                // single document, so one request returns the member count, the
                                // wallet, sales and attendance histories, and the current
                                // attendances.
                                int numberOfItems = await LorroLorDatabase.GetNumberOfShooterModelsAsync();

                                List<WalletTransactionHistory> walletHistoryItems = await LorroLorDatabase.GetWalletHistoryAsync();

                                List<SalesDataHistory> salesHistoryItems = await LorroLorDatabase.GetSalesHistoryAsync();

                                List<AttendanceHistory> historyItems = await LorroLorDatabase.GetAttendancesAllHistoryAsync();

                                // Here we also return Attendances
                                List<Attendance> attendances = await LorroLorDatabase.GetLocalAttendancesAsync();

                                // This multi-argument overload places every result in one XML
                                // response rather than five separate ones.
                                response = Serialization.ConvertToXML(numberOfItems, walletHistoryItems, salesHistoryItems, historyItems, attendances);
                            }
                            break;
                        case "STA":

                            // AttendanceStatusTypes
                            {
                                List<AttendanceStatusType> attendanceStats = await LorroLorDatabase.GetAttendanceStatusTypesAsync();
                                response = Serialization.ConvertToXML(attendanceStats);
                            }
                            break;
                        case "SYS":

                            // Settings
                            {
                                // Settings are looked up by the caller's access token, which at
                                // this point is known to equal lorroLorAccessToken.
                                List<UserSettings> userSettings = await LorroLorDatabase.GetUserSettingsAsync(clientConnect.AccessToken);

                                // Club-level values travel as Key/Value pairs alongside the
                                // per-user settings.
                                List<Setting> settings = new();
                                // The ! on Club only silences the nullability warning. A null Club
                                // throws here, and the catch closes the response without a body.
                                // IndoorToggle becomes "I" when true and "O" when false, and
                                // LogoutTimeout is sent in its ToString form.
                                settings.AddRange(
                                    [
                                        new () {Key = "Name", Value = AppSettings.Club!.Name },
                                        new () { Key = "UserRole", Value = mUserRoles },
                                        new () { Key = "IndoorToggle", Value = AppSettings.IndoorToggle ? "I" : "O" },
                                        new () { Key = "LogoutTimeout", Value = AppSettings.LogoutTimeout.ToString() },
                                        new () { Key = "ArmServerAccessToken", Value = AppSettings.ArmServerAccessToken }
                                    ]);

                                // Both lists go into one document, so clients receive user
                                // settings and club settings together.
                                response = Serialization.ConvertToXML(userSettings, settings);
                            }
                            break;
                        case "TYP":

                            // Introducee Type
                            {
                                List<MemberCategories> memberCategories = await LorroLorDatabase.GetMemberCategoriesAsync();
                                response = Serialization.ConvertToXML(memberCategories);
                            }
                            break;
                        case "TAR":
                            {
                                List<Target> targets = await LorroLorDatabase.GetTargetTypesAsync();
                                response = Serialization.ConvertToXML(targets);
                            }
                            break;
                        case "USR":
                            {
                                List<UserRoles> userRoles = await LorroLorDatabase.GetUserRolesAsync();
                                response = Serialization.ConvertToXML(userRoles);
                            }
                            break;
                        case "WEC":
                            {
                                List<WeaponCategory> weaponCats = await LorroLorDatabase.GetWeaponCategoriesAsync();
                                response = Serialization.ConvertToXML(weaponCats);
                            }
                            break;
                        case "WEP":
                            {
                                List<Weapons> weapons = await LorroLorDatabase.GetWeaponsAsync();
                                response = Serialization.ConvertToXML(weapons);
                            }
                            break;
                        case "WT1":
                            {
                                List<WeaponTypes> weaponTypes = await LorroLorDatabase.GetWeaponTypesAsync();
                                response = Serialization.ConvertToXML(weaponTypes);
                            }
                            break;
                        case "WT2":
                            {
                                List<CanteenItems> canteenItems = await LorroLorDatabase.GetCanteenItemsAsync();
                                response = Serialization.ConvertToXML(canteenItems);
                            }
                            break;
                        case "ICT":
                            {
                                List<SytarexTypes> sytarexTypes = await LorroLorDatabase.GetSytarexTypesAsync();
                                response = Serialization.ConvertToXML(sytarexTypes);
                            }
                            break;
                        case "ICR":
                            {

                                List<SytarexResults> sytarexResults = await LorroLorDatabase.GetSytarexResultsAsync();
                                response = Serialization.ConvertToXML(sytarexResults);
                            }
                            break;
                        case "ICA":
                            {

                                List<SytarexCards> sytarexCards = await LorroLorDatabase.GetSytarexCardsAsync();
                                response = Serialization.ConvertToXML(sytarexCards);
                            }
                            break;
                        case "UTA":
                            {
                                List<UserTagTypes> userTagTypes = await LorroLorDatabase.GetUserTagTypesAsync();
                                response = Serialization.ConvertToXML(userTagTypes);
                            }
                            break;
                        case "UTY":
                            {
                                List<UserTags> userTags = await LorroLorDatabase.GetUserTagsAsync();
                                response = Serialization.ConvertToXML(userTags);
                            }
                            break;
                        case "WEH":
                            {
                                // This query takes no date, so every handout history row is sent
                                // on each request.
                                List<WeaponsHandoutHistory> weaponsHandoutHistories = await LorroLorDatabase.GetWeaponsHandoutHistoryAllAsync();
                                response = Serialization.ConvertToXML(weaponsHandoutHistories);
                            }
                            break;
                    }

                    // ContentLength64 below must be a byte count, not a character count. For
                    // example, "é" is one character but two UTF-8 bytes.
                    byte[] buf = Encoding.UTF8.GetBytes(response);
                    ms.Write(buf, 0, buf.Length);

                    httpResponse.ContentType = "text/plain";
                    httpResponse.ContentEncoding = Encoding.UTF8;
                    // HttpListenerResponse accepts the content length only before anything is
                    // written to OutputStream, so it is set from the buffered length first.
                    httpResponse.ContentLength64 = ms.Length;
                    // Only this success path sets a status explicitly. A failure before this point
                    // goes to the catch, which closes the response without setting one.
                    httpResponse.StatusCode = (int)HttpStatusCode.OK;

                    // Write left the position at the end of the stream. Without this rewind,
                    // CopyTo would copy nothing, and the client would be promised bytes it never
                    // receives.
                    ms.Position = 0;
                    ms.CopyTo(httpResponse.OutputStream);
                    httpResponse.OutputStream.Flush();
                    // Close sends the response and frees the connection. After an exception the
                    // catch below closes the response instead.
                    httpResponse.Close();
                }
            }
            catch (Exception e)
            {
                // Logging comes first, so the original failure is recorded even if closing the
                // response also fails.
                Debug.WriteException(e);
                // Close can itself throw, for example when the connection is already gone. The
                // nested try keeps that second exception from escaping through the async void
                // method.
                try
                {
                    httpResponse.Close();
                }
                catch (Exception closeException)
                {
                    // Only the close failure is logged here, because the original exception was
                    // already written above.
                    Debug.WriteException(closeException);
                }
            }
        });
    }
}
