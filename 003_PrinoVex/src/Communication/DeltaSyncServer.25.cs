/*
 * Answers a delta sync request by gathering full copies of many database tables into one
 * ClientServerRequestResponse and writing it back as JSON. Only a POST with a non-empty body is
 * processed. The body is parsed as a ClientServerRequest, and its token must equal the engine's
 * communications password before any data is read. The tables are read one after another, each
 * with its own await, and members are fetched in twenty fixed slices. The request's inner Request
 * string is parsed as a second JSON object only after every read; it decides whether per-user
 * settings are added and whether the response goes out at all. Every response write and error
 * reply is started without being awaited.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Class to disecnt the API call for the Delta Sync Service.
    /// </summary>
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// Creates the routes for deltaSync server backup.
        /// </summary>
        /// <param name="req">The http Response to build on.</param>
        /// <param name="httpListener">The HTTP listener.</param>
        /// <returns>Wether or not to keep the connection open.</returns>
        private async Task<bool> DeltaSyncRoutesAsync(IHttpResponse req, HttpListener httpListener)
        {
            // Stays false on every path except the two user name and user ID rejections, which
            // return true directly. A successful response and every other error both report false
            // to the caller.
            bool result = false;

            // A zero from CompareTo marks a match. GET gets the same 404 reply as any method other
            // than POST, so only POST reaches the sync logic.
            if ("GET".CompareTo(req.HTTPMethode) == 0)
            {
                _ = SendErrorResponseAsync(req, "Unknown method!", HttpStatusCode.NotFound);
            }
            else if ("POST".CompareTo(req.HTTPMethode) == 0)
            {
                // An empty body is rejected here with 400 before any parsing. A body of only
                // whitespace passes this check and is left to the JSON parser.
                if (req.Body.CompareTo(string.Empty) != 0)
                {
                    // When the data-handling object is null, the request ends with a 500 reply and
                    // no table is read.
                    if (App.DataHandling != null)
                    {
                        try
                        {
                            // Malformed JSON makes the deserializer throw, which lands in the
                            // catch block below. A body holding the JSON literal null yields null
                            // instead and takes the 400 branch.
                            ClientServerRequest? clientServerRequest = JsonConvert.DeserializeObject<ClientServerRequest>(req.Body);

                            if (clientServerRequest != null)
                            {
                                // The token must match the communications password. A mismatch
                                // gets the same 400 message as an unparseable request, so the two
                                // cases look alike in the reply text.
                                if (App.Engine.CommunicationsPassword.CompareTo(clientServerRequest.AuthenticationToken) == 0)
                                {
                                    // The response is built with the same password. Its RequestID
                                    // echoes the client's raw Request string behind a 'Response_'
                                    // prefix, so a Request of '{}' gives 'Response_{}'.
                                    ClientServerRequestResponse responseData = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                                    responseData.RequestID = $"Response_{clientServerRequest.Request}";

                                    // Each table below follows the same pattern: it is read whole,
                                    // and its rows are appended to the matching response
                                    // collection. A null read leaves that section as the response
                                    // object already holds it, so one missing table does not stop
                                    // the sync.
                                    var ammunitionCategories = await App.Engine.Database.GetAmmunitionCategoriesUnFiltered(this);

                                    if (ammunitionCategories != null)
                                    {
                                        foreach (AmmunitionCategories ammunitionCategory in ammunitionCategories)
                                            responseData.AmmunitionCategories.Add(ammunitionCategory);
                                    }

                                    var Calibers = await App.Engine.Database.GetCalibersUnFiltered(this);

                                    if (Calibers != null)
                                    {
                                        foreach (Caliber caliber in Calibers)
                                            responseData.Calibers.Add(caliber);
                                    }

                                    var CaliberTypes = await App.Engine.Database.GetCaliberTypeUnFiltered(this);

                                    if (CaliberTypes != null)
                                    {
                                        foreach (var caliberType in CaliberTypes)
                                            responseData.CaliberTypes.Add(caliberType);
                                    }

                                    var Ammunitions = await App.Engine.Database.GetAmmunitionsUnFiltered(this);

                                    if (Ammunitions != null)
                                    {
                                        foreach (Ammunition ammunition in Ammunitions)
                                            responseData.Ammunition.Add(ammunition);
                                    }

                                    var WalletTransactionHistories = await App.Engine.Database.GetWalletTransactionHistoriesOnCloseOutDateUnfiltered(this);

                                    if (WalletTransactionHistories != null)
                                    {
                                        foreach (var walletTransactionHistory in WalletTransactionHistories)
                                            responseData.WalletTransactionHistories.Add(walletTransactionHistory);
                                    }

                                    var SaleDataHistories = await App.Engine.Database.GetSalesDataHistoryUnFiltered(this);

                                    if (SaleDataHistories != null)
                                    {
                                        foreach (SalesDataHistory saleDataHistory in SaleDataHistories)
                                            responseData.SalesDataHistories.Add(saleDataHistory);
                                    }

                                    var AttendanceHistories = await App.Engine.Database.GetAttendanceHistoryUnFiltered(this);

                                    if (AttendanceHistories != null)
                                    {
                                        foreach (AttendanceHistory attendanceHistory in AttendanceHistories)
                                            responseData.AttendanceHistories.Add(attendanceHistory);
                                    }

                                    var Attendances = await App.Engine.Database.GetAttendanceUnFiltered(this);

                                    if (Attendances != null)
                                    {
                                        foreach (Attendance attendance in Attendances)
                                            responseData.Attendances.Add(attendance);
                                    }

                                    // Members are not read in one call. The total count is split
                                    // into twenty slices of equal size, rounded up so that
                                    // together they reach at least the total. For 45 members, 45 /
                                    // 20 = 2.25 rounds up to 3, giving offsets 0, 3, ..., 57 with
                                    // 3 rows each, which covers up to 60 rows.
                                    int totalMemberCount = await App.Engine.Database.GetCountOfShootersInDatabaseUnfilteredAsync(this);
                                    int chunkSize = (int)Math.Ceiling((float)totalMemberCount / 20);

                                    // The loop makes exactly twenty calls whatever the count. With
                                    // zero members the chunk size is 0, so each call asks for zero
                                    // rows. When the slices run past the last member, the later
                                    // calls ask beyond the end.
                                    for (int index = 0; index < 20; index++)
                                    {
                                        // The offset is index * chunkSize and the count is
                                        // chunkSize, so index 4 in the 45-member example asks for
                                        // the rows at offsets 12 to 14.
                                        List<ShooterDataModel>? shooters = await App.Engine.Database.GetShootersInternalAsync(MemberStatus.Undefined, index * chunkSize, chunkSize, this);

                                        if (shooters != null)
                                        {
                                            foreach(ShooterDataModel shooter in shooters)
                                            {
                                                 responseData.Members.Add(shooter);
                                            }
                                        }
                                    }
                                        
                                    // Change dates are added only when the client sent a last
                                    // comparison time. A request without one gets members but no
                                    // MemberChangedDates.
                                    if(clientServerRequest.LastComparison != null)
                                    {
                                        var  memberChanged = await App.Engine.Database.GetMemberChangedDateResponsesAsync(clientServerRequest.LastComparison.Value, this);

                                        if(memberChanged != null)
                                        {
                                            foreach(MemberChangedDateResponse item in memberChanged)
                                            {
                                                responseData.MemberChangedDates.Add(item);
                                            }
                                        }
                                    }

                                    var MemberCategories = await App.Engine.Database.GetMemberCategoriesUnfiltered(this);

                                    if (MemberCategories != null)
                                    {
                                        foreach (var memberCategory in MemberCategories)
                                            responseData.MemberCategories.Add(memberCategory);
                                    }

                                    var Target = await App.Engine.Database.GetTargetsUnfiltered(this);

                                    if (Target != null)
                                    {
                                        foreach (var target in Target)
                                            responseData.Target.Add(target);
                                    }

                                    var UserRoles = await App.Engine.Database.GetUserRolesUnfiltered(this);

                                    if (UserRoles != null)
                                    {
                                        foreach (var userRole in UserRoles)
                                            responseData.UserRoles.Add(userRole);
                                    }

                                    var WeaponCategory = await App.Engine.Database.GetWeaponCategoriesUnfiltered(this);

                                    if (WeaponCategory != null)
                                    {
                                        foreach (var weaponCategory in WeaponCategory)
                                            responseData.WeaponCategory.Add(weaponCategory);
                                    }

                                    var SytarexResults = await App.Engine.Database.GetSytarexResultsUnFiltered(this);

                                    if (SytarexResults != null)
                                    {
                                        foreach (var sytarexResult in SytarexResults)
                                            responseData.SytarexResults.Add(sytarexResult);
                                    }

                                    var WeaponTypes = await App.Engine.Database.GetWeaponTypes(this);

                                    if (WeaponTypes != null)
                                    {
                                        foreach (var weaponType in WeaponTypes)
                                            responseData.WeaponTypes.Add(weaponType);
                                    }

                                    var UserTagTypes = await App.Engine.Database.GetUserTagTypes(this);

                                    if (UserTagTypes != null)
                                    {
                                        foreach (var userTagType in UserTagTypes)
                                            responseData.UserTagTypes.Add(userTagType);
                                    }

                                    var UserTags = await App.Engine.Database.GetUserTagsUnfiltered(this);

                                    if (UserTags != null)
                                    {
                                        foreach (var userTag in UserTags)
                                            responseData.UserTags.Add(userTag);
                                    }

                                    var Weapons = await App.Engine.Database.GetWeaponsUnfiltered(this);

                                    if (Weapons != null)
                                    {
                                        foreach (var weapon in Weapons)
                                            responseData.Weapons.Add(weapon);
                                    }

                                    var CanteenItem = await App.Engine.Database.GetCanteenItemsUnfiltered(this);

                                    if (CanteenItem != null)
                                    {
                                        foreach (CanteenItems CanteenItems in CanteenItem)
                                            responseData.CanteenItems.Add(CanteenItems);
                                    }

                                    var IntroduceeRegister = await App.Engine.Database.GetIntroduceeRegisterUnFiltered(this);

                                    if (IntroduceeRegister != null)
                                    {
                                        foreach (var introducee in IntroduceeRegister)
                                            responseData.IntroduceeRegister.Add(introducee);
                                    }

                                    var WeaponHandoutHistories = await App.Engine.Database.GetWeaponHandoutHistoryUnFiltered(this);

                                    if (WeaponHandoutHistories != null)
                                    {
                                        foreach (WeaponsHandoutHistory handoutHistory in WeaponHandoutHistories)
                                            responseData.WeaponHandoutHistories.Add(handoutHistory);
                                    }

                                    var SytarexTypes = await App.Engine.Database.GetSytarexTypesUnFiltered(this);

                                    if (SytarexTypes != null)
                                    {
                                        foreach (var sytarexType in SytarexTypes)
                                            responseData.SytarexTypes.Add(sytarexType);
                                    }

                                    var SytarexCards = await App.Engine.Database.GetSytarexCardsUnfiltered(this);

                                    if (SytarexCards != null)
                                    {
                                        foreach (var sytarexCard in SytarexCards)
                                            responseData.SytarexCards.Add(sytarexCard);
                                    }

                                    // Settings are fetched only for the client ID named in the
                                    // request.
                                    var setting = await App.Engine.Database.GetSettingsUnFiltered(clientServerRequest.ClientId, this);

                                    if (setting != null)
                                    {
                                        // The stored PDF project file is decompressed and written
                                        // back onto the same settings object, so the client
                                        // receives the decompressed text rather than the stored
                                        // form.
                                        string tempPdfDecodedStringCompatible = setting.SettingsPdfProjectFile.Decompress();
                                        setting.SettingsPdfProjectFile = tempPdfDecodedStringCompatible;
                                        // Settings is keyed by the client ID taken from the
                                        // settings record. TryAdd leaves any existing entry for
                                        // that key in place, and its boolean result is discarded.
                                        _ = responseData.Settings.TryAdd(setting.SierraClientID, setting);
                                    }

                                    // The Request field carries a second JSON document, which is
                                    // parsed only now, after every table has been read. If it is
                                    // malformed, the exception goes to the catch block and the
                                    // gathered data is never sent.
                                    RequestDeltaSyncClientConnect? requestDeltaSyncClientConnect = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(clientServerRequest.Request);

                                    // A null result, such as a Request of 'null', discards the
                                    // collected data and answers 400.
                                    if (requestDeltaSyncClientConnect != null)
                                    {
                                        // A non-empty user name takes precedence, and the user ID
                                        // is checked only when the name is empty. When both are
                                        // empty, no user settings are added but the response is
                                        // still sent.
                                        if (requestDeltaSyncClientConnect.UserName.CompareTo(string.Empty) != 0)
                                        {
                                            // Any character that is not a letter or digit rejects
                                            // the request, so 'user_1' fails on the underscore.
                                            // char.IsLetterOrDigit also accepts non-Latin letters
                                            // and digits, so those pass.
                                            if (requestDeltaSyncClientConnect.UserName.Where(p => !char.IsLetterOrDigit(p)).Count() != 0)
                                            {
                                                _ = SendErrorResponseAsync(req, "request DeltaSyncClientConnect incorrect", HttpStatusCode.BadRequest);
                                                // Returning here skips the response write, so none
                                                // of the collected data is sent. The 400 reply goes
                                                // out unawaited and the caller gets true.
                                                return true;
                                            }

                                            // The name reaches the lookup only after the character
                                            // check. A null result simply leaves UserSettings
                                            // without an entry.
                                            UserSettings? userSettings = await App.Engine.Database.GetUserSettingsUnFiltered(requestDeltaSyncClientConnect.UserName, this);

                                            if (userSettings != null)
                                            {
                                                responseData.UserSettings.Add(userSettings);
                                            }
                                        }
                                        else if (requestDeltaSyncClientConnect.UserID.CompareTo(string.Empty) != 0)
                                        {
                                            // The same character check and the same early 400 and
                                            // true result apply to the user ID.
                                            if (requestDeltaSyncClientConnect.UserID.Where(p => !char.IsLetterOrDigit(p)).Count() != 0)
                                            {
                                                _ = SendErrorResponseAsync(req, "request DeltaSyncClientConnect incorrect", HttpStatusCode.BadRequest);
                                                return true;
                                            }

                                            // The ID goes to the same lookup the user name uses,
                                            // and a null result likewise adds nothing.
                                            UserSettings? userSettings = await App.Engine.Database.GetUserSettingsUnFiltered(requestDeltaSyncClientConnect.UserID, this);

                                            if (userSettings != null)
                                            {
                                                responseData.UserSettings.Add(userSettings);
                                            }
                                        }

                                        // The write is started and not awaited, so the method can
                                        // return before the JSON is fully sent.
                                        _ = req.WriteJsonResponseAsync(responseData, HttpStatusCode.OK);
                                    }
                                    else
                                    {
                                        _ = SendErrorResponseAsync(req, "request DeltaSyncClientConnect incorrect", HttpStatusCode.BadRequest);
                                    }
                                }
                                else
                                {
                                    _ = SendErrorResponseAsync(req, "ClientServerRequest request failed", HttpStatusCode.BadRequest);
                                }
                            }
                            else
                            {
                                _ = SendErrorResponseAsync(req, "ClientServerRequest request failed", HttpStatusCode.BadRequest);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from parsing, any database read, or decompression end up
                            // here. Only the message is logged, no reply is written on this path,
                            // and the method returns false.
                            App.Engine.Logger.WriteToLog(typeof(DeltaSyncServer), Logging.LogType.ERROR, $"Exception in the DeltaSyncRoutes! '{ex.Message}'.");
                        }
                    }
                    else
                    {
                        // The body is never parsed in this case, and the reply is a server error
                        // rather than a client error.
                        _ = SendErrorResponseAsync(req, "ClientServerRequest request failed", HttpStatusCode.InternalServerError);
                    }
                }
                else
                {
                    _ = SendErrorResponseAsync(req, "Request body empty!", HttpStatusCode.BadRequest);
                }
            }
            else
            {
                // PUT, DELETE and every other method besides POST get the same 404 as GET.
                _ = SendErrorResponseAsync(req, "Unknown method!", HttpStatusCode.NotFound);
            }

            return result;
        }
    }
}
