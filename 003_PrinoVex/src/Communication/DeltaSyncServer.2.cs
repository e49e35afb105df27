/*
 * Handles a client's delta-sync connect request over an HttpListener and answers with a JSON
 * snapshot of server data. The request body is deserialized and checked against the stored license
 * key and the client-access check before any data is read. On success, per-user settings and
 * shooter photo paths are gathered into one dictionary, and each table is read through a
 * DatabaseHandler query with a fixed early cutoff date and serialized with Newtonsoft. Every
 * serialized string is concatenated in a fixed order and hashed, then the strings and hash are
 * wrapped in one envelope written with System.Text.Json. Any exception sends a generic error reply
 * and is then logged.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Controllers;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Logging;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Syncfusion.Maui.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Numerics;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace PrinoVex.Communication;

internal class DeltaSyncServer
{
    /// <summary>
    /// BaseProcess, ClientBatteryMode and FinalProcess are read only to build the stopwatch log
    /// label on the success path. The reply always goes through FinishClientRequest with status
    /// "ok" or "error".
    /// </summary>
    private async Task RequestDeltaSyncClientConnect(HttpListenerContext context, string clientVersion, string BaseProcess, string ClientBatteryMode, string FinalProcess)
    {
        // Declared outside the try so the catch block can log the client's identifying fields when
        // deserialization got that far.
        RequestDeltaSyncClientConnect input = null!;
        try
        {
            try
            {
                // StreamReader disposes the request InputStream with it, so the body can be read
                // only once, here.
                using (StreamReader reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
                {
                    string JsonString = reader.ReadToEnd();
                    // Empty body text makes DeserializeObject return null, which the first check
                    // below turns into a license error; malformed JSON throws and ends in
                    // internal_server_error instead.
                    input = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(JsonString)!;
                }
                // Blocks the handler thread until the settings list is loaded, because the stored
                // key is needed before any validation.
                List<Setting> Source = SettingsController.GetSettings().ConfigureAwait(continueOnCapturedContext: false).GetAwaiter().GetResult();
                // The tag is lowercased before comparison, so "LicenseKey" and "licensekey" both
                // match; when no such row exists LicenseKey is null.
                string LicenseKey = Source.FirstOrDefault((Setting x) => x.Tag.ToLower() == "licensekey")?.Data;
                // All three rejection branches send the same message, so a client cannot tell
                // which check failed.
                if (input is null || input.MacAddress is null || input.Hash1369 is null)
                {
                    await new ServerController().FinishClientRequest(context, "error", "invalid_or_expired_license_key");
                }
                else if (!string.Equals(input.LicenseKey, LicenseKey, StringComparison.OrdinalIgnoreCase))
                {
                    await new ServerController().FinishClientRequest(context, "error", "invalid_or_expired_license_key");
                }
                else if (!ClientAccessLicenseController.IsClientLicenceKey(input.MacAddress, input.Hash1369))
                {
                    await new ServerController().FinishClientRequest(context, "error", "invalid_or_expired_license_key");

                }
                else
                {
                    // Mixed into the hash input below but placed in no property of the reply.
                    string text = SettingsController.GetSecretKey() + "SALT_PLACEHOLDER";
                    Dictionary<string, string> items = new Dictionary<string, string>();
                    foreach (UserSettings Setting in (await SettingsController.GetAllUserSettingsTasks().ConfigureAwait(continueOnCapturedContext: false)).ToList())
                    {
                        // Dictionary.Add throws on a duplicate key. Two settings rows for one
                        // user end in the generic
                        // internal_server_error reply.
                        items.Add($"UserSetting{Setting.UserUid}", Setting.UserSettingJson);
                    }
                    // The indexer overwrites, so two shooters with the same ShooterIDNr leave only
                    // the last one's paths; the "ShooterPhoto" and "UserSetting" prefixes keep
                    // these keys apart from the user-setting keys.
                    foreach (ShooterDataModel Shooter in (await ShooterController.GetAllShooters().ConfigureAwait(continueOnCapturedContext: false)).ToList())
                    {
                        items[$"ShooterPhoto{Shooter.ShooterIDNr}"] = Shooter.PhotoPath;
                        items[$"ShooterExampleSignaturePhoto{Shooter.ShooterIDNr}"] = Shooter.ExampleSignaturePhoto;
                    }
                    // One cutoff shared by every DataFrom query below, so all tables are read from
                    // the same starting point.
                    DateTime dateTime = Convert.ToDateTime("1979-01-01 00:00:00");
                    List<MemberChangedDateResponse> memberTimeStamps = await DatabaseHandler.GetMemberChangedDateDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);

                    // Iterates a copy because RemoveAll changes memberTimeStamps, and changing a
                    // list inside its own foreach throws InvalidOperationException.
                    foreach (MemberChangedDateResponse Line in new List<MemberChangedDateResponse>(memberTimeStamps))
                    {
                        string MemberUid = Line.MemberUid;
                        ShooterDataModel Shooter = await ShooterController.GetShooterByUid(MemberUid).ConfigureAwait(continueOnCapturedContext: false);
                        // Only entries whose shooter lookup yields ShooterIDNr 0 survive; e.g. of
                        // three rows where one member resolves to IDNr 12, two rows stay.
                        // RemoveAll drops every row for that uid, not just the current one.
                        if (Shooter.ShooterIDNr != 0)
                        {
                            memberTimeStamps.RemoveAll((MemberChangedDateResponse x) => x.MemberUid == MemberUid);
                        }
                    }
                    // Serialized only after both loops finish, so the string reflects every key
                    // added above; the hash depends on this exact text.
                    string jsonBin = JsonConvert.SerializeObject(items);
                    List<Attendance> table = await DatabaseHandler.GetAttendanceDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<Caliber> table2 = await DatabaseHandler.GetCaliberDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<CaliberTypes> table3 = await DatabaseHandler.GetCaliberTypeDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<AmmunitionCategories> table4 = await DatabaseHandler.GetAmmunitionCategoriesDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<Ammunition> table5 = await DatabaseHandler.GetAmmunitionDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<WalletTransactionHistory> table6 = await DatabaseHandler.GetWalletTransactionHistoryDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<SalesDataHistory> table7 = await DatabaseHandler.GetSalesDataHistoryDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<AttendanceHistory> table8 = await DatabaseHandler.GetAttendanceHistoryDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    int attendanceStatusTypesCount = await DatabaseHandler.AttendanceStatusTypesCount();
                    List<AttendanceStatusType> table9 = await DatabaseHandler.GetAttendanceStatusTypesDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<MemberCategories> table10 = await DatabaseHandler.GetMemberCategoriesDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<Target> table11 = await DatabaseHandler.GetTargetDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<UserRoles> table12 = await DatabaseHandler.GetUserRolesDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<WeaponCategory> table13 = await DatabaseHandler.GetWeaponCategoryDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<SytarexResults> table14 = await DatabaseHandler.GetSytarexResultsDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<WeaponTypes> table15 = await DatabaseHandler.GetWeaponTypeDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<UserTagTypes> table16 = await DatabaseHandler.GetUserTagTypesDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<UserTags> table17 = await DatabaseHandler.GetUserTagsDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<Weapons> table18 = await DatabaseHandler.GetWeaponDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<CanteenItems> table19 = await DatabaseHandler.GetCanteenItemsFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<IntroduceeRegister> table20 = await DatabaseHandler.GetIntroduceeRegisterFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<WeaponsHandoutHistory> table21 = await DatabaseHandler.GetWeaponHandOutHistoryDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<SytarexTypes> table22 = await DatabaseHandler.GetSytarexTypesDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    List<SytarexCards> table23 = await DatabaseHandler.GetSytarexCardsDataFrom(dateTime).ConfigureAwait(continueOnCapturedContext: false);
                    // Read again asynchronously for the reply; this list includes the licensekey
                    // row read at the start, when it exists.
                    List<Setting> table24 = await SettingsController.GetSettings().ConfigureAwait(continueOnCapturedContext: false);
                    // Each table is serialized once and the same string is used both in the hash
                    // input and as the reply property, so the two cannot drift apart.
                    string jsonTableDataMemberChanged = JsonConvert.SerializeObject(memberTimeStamps);
                    string jsonTableDataAttendance = JsonConvert.SerializeObject(table);
                    string jsonTableDataCaliber = JsonConvert.SerializeObject(table2);
                    string jsonTableDataCaliberType = JsonConvert.SerializeObject(table3);
                    string jsonTableDataAmmunitionCategory = JsonConvert.SerializeObject(table4);
                    string jsonTableDataAmmunition = JsonConvert.SerializeObject(table5);
                    string jsonTableDataWalletTransactionHistory = JsonConvert.SerializeObject(table6);
                    string jsonTableDataSalesDataHistory = JsonConvert.SerializeObject(table7);
                    string jsonTableDataAttendanceHistory = JsonConvert.SerializeObject(table8);
                    string jsonTableDataAttendanceStatusType = JsonConvert.SerializeObject(table9);
                    string jsonTableDataMemberCategories = JsonConvert.SerializeObject(table10);
                    string jsonTableDataTarget = JsonConvert.SerializeObject(table11);
                    string jsonTableDataUserRoles = JsonConvert.SerializeObject(table12);
                    string jsonTableDataWeaponCategories = JsonConvert.SerializeObject(table13);
                    string jsonTableDataSytarexResults = JsonConvert.SerializeObject(table14);
                    string jsonTableDataWeaponTypes = JsonConvert.SerializeObject(table15);
                    string jsonTableDataUserTagTypes = JsonConvert.SerializeObject(table16);
                    string jsonTableDataUserTags = JsonConvert.SerializeObject(table17);
                    string jsonTableDataWeapons = JsonConvert.SerializeObject(table18);
                    string jsonTableDataCanteenItems = JsonConvert.SerializeObject(table19);
                    string jsonTableDataIntroduceeRegister = JsonConvert.SerializeObject(table20);
                    string jsonTableDataWeaponHandoutHistory = JsonConvert.SerializeObject(table21);
                    string jsonTableDataSytarexTypes = JsonConvert.SerializeObject(table22);
                    string jsonTableDataSytarexCards = JsonConvert.SerializeObject(table23);
                    string jsonTableDataSettings = JsonConvert.SerializeObject(table24);
                    // The hash input order is license key, MAC, user uid, the secret text, the bin
                    // data, then the tables from member-changed through settings. Any reordering,
                    // added table or change in serialization changes the hash, so the code that
                    // checks Hash1369 must use the same sequence. UserUid, LicenseKey and
                    // ClientVersion are echoed from the request; ClientTime is the server's UTC
                    // time with milliseconds.
                    RequestDeltaSyncClientConnect content = new RequestDeltaSyncClientConnect
                    {
                        MacAddress = input.MacAddress,
                        BinData = jsonBin,
                        Hash1369 = Utils.ComputeHash(input.LicenseKey + input.MacAddress + input.UserUid + text + jsonBin + jsonTableDataMemberChanged + jsonTableDataAttendance + jsonTableDataCaliber + jsonTableDataCaliberType + jsonTableDataAmmunitionCategory + jsonTableDataAmmunition + jsonTableDataWalletTransactionHistory + jsonTableDataSalesDataHistory + jsonTableDataAttendanceHistory + jsonTableDataAttendanceStatusType + jsonTableDataMemberCategories + jsonTableDataTarget + jsonTableDataUserRoles + jsonTableDataWeaponCategories + jsonTableDataSytarexResults + jsonTableDataWeaponTypes + jsonTableDataUserTagTypes + jsonTableDataUserTags + jsonTableDataWeapons + jsonTableDataCanteenItems + jsonTableDataIntroduceeRegister + jsonTableDataWeaponHandoutHistory + jsonTableDataSytarexTypes + jsonTableDataSytarexCards + jsonTableDataSettings),
                        ClientTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                        UserUid = input.UserUid,
                        LicenseKey = input.LicenseKey,
                        ClientVersion = input.ClientVersion,
                        TableDataMemberChanged = jsonTableDataMemberChanged,
                        TableDataAttendance = jsonTableDataAttendance,
                        TableDataCaliber = jsonTableDataCaliber,
                        TableDataCaliberType = jsonTableDataCaliberType,
                        TableDataAmmunitionCategory = jsonTableDataAmmunitionCategory,
                        TableDataAmmunition = jsonTableDataAmmunition,
                        TableDataWalletTransactionHistory = jsonTableDataWalletTransactionHistory,
                        TableDataSalesDataHistory = jsonTableDataSalesDataHistory,
                        TableDataAttendanceHistory = jsonTableDataAttendanceHistory,
                        TableDataAttendanceStatusType = jsonTableDataAttendanceStatusType,
                        TableDataMemberCategories = jsonTableDataMemberCategories,
                        TableDataTarget = jsonTableDataTarget,
                        TableDataUserRoles = jsonTableDataUserRoles,
                        TableDataWeaponCategories = jsonTableDataWeaponCategories,
                        TableDataSytarexResults = jsonTableDataSytarexResults,
                        TableDataWeaponTypes = jsonTableDataWeaponTypes,
                        TableDataUserTagTypes = jsonTableDataUserTagTypes,
                        TableDataUserTags = jsonTableDataUserTags,
                        TableDataWeapons = jsonTableDataWeapons,
                        TableDataCanteenItems = jsonTableDataCanteenItems,
                        TableDataIntroduceeRegister = jsonTableDataIntroduceeRegister,
                        TableDataWeaponHandoutHistory = jsonTableDataWeaponHandoutHistory,
                        TableDataSytarexTypes = jsonTableDataSytarexTypes,
                        TableDataSytarexCards = jsonTableDataSytarexCards,
                        TableDataSettings = jsonTableDataSettings
                    };
                    // Only wraps the envelope; the table payloads are already strings, so this
                    // serializer writes them as quoted JSON strings without touching their content
                    // or the hash. Properties left null, such as fields not set in the initializer
                    // above, are omitted from the output.
                    JsonSerializerOptions options = new JsonSerializerOptions
                    {
                        WriteIndented = false,
                        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
                    };
                    string Result = System.Text.Json.JsonSerializer.Serialize(content, options);

                    // Logged just before the reply, so the timing covers the whole data build but
                    // not the write to the client.
                    ServerLogger.ConsoleStopWatch(BaseProcess + "|RequestDeltaSyncClientConnect|" + ClientBatteryMode + "| " + FinalProcess);

                    // Result is the full serialized envelope passed as the reply's message
                    // argument.
                    await new ServerController().FinishClientRequest(context, "ok", Result);
                }
            }
            catch (Exception ex)
            {
                // The reply is sent before any logging, and the logging sits in its own try, so a
                // failure while building log text does not affect the response already sent.
                await new ServerController().FinishClientRequest(context, "error", "internal_server_error");
                try
                {
                    // input is non-null whenever deserialization succeeded, even if the failure
                    // came later, such as a duplicate user-setting key or a failed table read.
                    if (input is not null)
                    {
                        // Each field falls back to an empty string so a missing value in the
                        // request does not break the interpolation.
                        ServerLogger LogFast = new ServerLogger("PMCD", $"Error DeltaSyncServer Send DELTA DATA request - Server-Side Delta Sync calculation:\r\n                input.MachineName: {input.MachineName ?? ""}\r\n                input.MacAddress: {input.MacAddress ?? ""}\r\n                input.WindowsVersion: {input.WindowsVersion ?? ""}\r\n                input.UserUid: {input.UserUid ?? ""}\r\n                input.ClientVersion: {input.ClientVersion ?? ""}\r\n                input.ClientTime: {input.ClientTime ?? ""}");
                    }
                    else
                    {
                        ServerLogger LogFast2 = new ServerLogger("PMCD", "Error DeltaSyncServer Send DELTA DATA request - Server-Side Delta Sync calculation: input is null");
                    }
                    // Records only the outer and first inner exception messages, not the stack
                    // trace; the stack appears only if this logging itself fails below.
                    ServerLogger LogFast3 = new ServerLogger("PMCD", $"Error DeltaSyncServer Send DELTA DATA request - Server-Side Delta Sync calculation:\r\nException: {ex.Message ?? ""}\r\n Inner Exception: {ex.InnerException?.Message ?? ""}");
                }
                catch (Exception Exception)
                {
                    // Exception.ToString includes the stack trace of the failure that happened
                    // while logging.
                    ServerLogger LogFast4 = new ServerLogger("PMCD", "Error DeltaSyncServer Send DELTA DATA request - Server-Side Delta Sync calculation:" + Exception.ToString());
                }
            }
        }
        finally
        {
            // Runs on the success, rejection and error paths alike, after the reply has been sent.
            input = null!;
        }
    }
}
