/*
 * Answers one JSON request from a delta-sync client and writes the reply into the given HTTP
 * listener context. The request's ApiMethod picks one branch: canteen items with encrypted
 * identifiers, a bundle of changed and reference data since the stored LastSync time, a
 * version-checked acknowledgement, or an update of LastSync itself. Every branch only fills
 * responseString, and the shared tail after the switch always sends it as a 200 reply. Clients
 * normally call GetChangedDataApi first and UpdateSyncTime afterwards, because the second call
 * moves the LastSync value that the first call reads.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Communication.Models;
using PrinoVex.Utility;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Makaretu.Dns;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace PrinoVex.Communication;

internal partial class DeltaSyncServer
{
    /// <summary>
    /// Reads and writes through the database context from the registered IDatabaseConnection, and
    /// sends exactly one response per call.
    /// </summary>
    private async Task AdjustData(string data, HttpListenerContext context)
    {
        var json = data;

        // The switch reads req.ApiMethod directly, so the body must deserialize to an object and
        // not to null.
        var req = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(json);

        // An ApiMethod that matches no case leaves this empty, so the caller gets a 200 reply with
        // an empty body.
        string responseString = string.Empty;

        IDatabaseConnection dbCon = DependencyService.Get<IDatabaseConnection>();
        var dbContext = dbCon.DbContext();

        switch (req.ApiMethod)
        {
            case "GetCanteenItems":
                // Task.Run unwraps the returned task, so ret is the finished row list.
                var ret = await Task.Run(() => dbContext.CanteenItems.GetAllAsync());

                foreach (var row in ret)
                {
                    // The identifiers are rewritten in place on the loaded rows before they are
                    // serialized, so the client only ever receives the encrypted form.
                    row.CanteenItemIdentifier = AesEncryption.EncryptString(row.CanteenItemIdentifier, "<AES_KEY_PLACEHOLDER>");
                }
                
                responseString = JsonConvert.SerializeObject(ret);

                break;

            case "GetChangedDataApi":

                var lastSync = await Task.Run(() => dbContext.Setting.GetAllAsync());
                // If the setting is missing, FirstOrDefault gives null and TryParse fails.
                var lastSyncString = lastSync.Where(i=>i.Name == "LastSync").Select(i=>i.Value).FirstOrDefault();
                // On a failed parse lastSyncDateTime is DateTime.MinValue, so the range below
                // starts at year 1 and covers every stored change. The string is parsed with the
                // current culture, matching the format that UpdateSyncTime writes.
                DateTime.TryParse(lastSyncString, out var lastSyncDateTime);

                // The lunch and evening windows only matter when the last sync happened today.
                if (lastSyncDateTime.Year == DateTime.Now.Year && lastSyncDateTime.Month == DateTime.Now.Month && lastSyncDateTime.Day == DateTime.Now.Day)
                {
                    // Formatting to "HH:mm" drops seconds, so 12:15:40 becomes 12:15:00. That
                    // value lies inside 11:30–13:30, which forces a full resend.
                    TimeSpan ts = TimeSpan.Parse(DateTime.Now.ToString("HH:mm"));
                    (TimeSpan startSpan, TimeSpan endSpan) = (new TimeSpan(11, 30, 00), new TimeSpan(13, 30, 00));
                    (TimeSpan startSpan2, TimeSpan endSpan2) = (new TimeSpan(16, 30, 00), new TimeSpan(17, 55, 00));

                    // The comparisons are strict, so exactly 11:30 or 13:30 falls outside the
                    // first window.
                    if ((ts > startSpan && ts < endSpan) || (ts > startSpan2 && ts < endSpan2))
                    {
                        // Year 2000 marks a full resend. Every later range query starts from it,
                        // and the sales branch further down tests for this year.
                        lastSyncDateTime = new DateTime(2000, 1, 1);
                    }
                }

                var shooters = await Task.Run(() =>
                {
                    var dateFromTime = lastSyncDateTime;
                    var dateToTime = DateTime.Now;
                    return dbContext.ShooterData.GetChangedByDateAsync(dateFromTime, dateToTime);
                });

                foreach (var shooter in shooters)
                {
                        if(!string.IsNullOrWhiteSpace(shooter.ZipCode))
                        {
                            // Keeps only letters, digits and whitespace, then uppercases, so
                            // "1234-ab" becomes "1234AB".
                            var cleanZipcode = new string(shooter.ZipCode.Where(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c)).ToArray()).ToUpper();
                            shooter.ZipCode = cleanZipcode;
                        }

                    // The key is decrypted again for each shooter. A matching key gets the
                    // personal fields encrypted, and any other key gets them blanked.
                    if (req.Key == AesEncryption.DecryptString("ZyFOF1k8pKR6izQGS+xsBeFu/mmnKvhmUEgDtnKS+/U=", "<AES_KEY_PLACEHOLDER>"))
                    {
                       foreach(var emergencyContact in shooter.EmergencyContacts)
                        {
                            emergencyContact.PhoneNumber = AesEncryption.EncryptString(emergencyContact.PhoneNumber, "<AES_KEY_PLACEHOLDER>");
                        }

                        // Each field is encrypted only when it has text, so empty values stay
                        // empty instead of becoming ciphertext.
                        if (!string.IsNullOrWhiteSpace(shooter.BirthDate)) shooter.BirthDate = AesEncryption.EncryptString(shooter.BirthDate, "<AES_KEY_PLACEHOLDER>");
                        if (!string.IsNullOrWhiteSpace(shooter.Phone)) shooter.Phone = AesEncryption.EncryptString(shooter.Phone, "<AES_KEY_PLACEHOLDER>");
                        if (!string.IsNullOrWhiteSpace(shooter.Phone2)) shooter.Phone2 = AesEncryption.EncryptString(shooter.Phone2, "<AES_KEY_PLACEHOLDER>");
                        if (!string.IsNullOrWhiteSpace(shooter.Email)) shooter.Email = AesEncryption.EncryptString(shooter.Email, "<AES_KEY_PLACEHOLDER>");
                        if (!string.IsNullOrWhiteSpace(shooter.Credentials.Username)) shooter.Credentials.Username = AesEncryption.EncryptString(shooter.Credentials.Username, "<AES_KEY_PLACEHOLDER>");
                        if (!string.IsNullOrWhiteSpace(shooter.Credentials.HashedPassword)) shooter.Credentials.HashedPassword = AesEncryption.EncryptString(shooter.Credentials.HashedPassword, "<AES_KEY_PLACEHOLDER>");
                        if (!string.IsNullOrWhiteSpace(shooter.Extra.MerelSharp)) shooter.Extra.MerelSharp = AesEncryption.EncryptString(shooter.Extra.MerelSharp, "<AES_KEY_PLACEHOLDER>");
                    }
                    else { 
                        // For a non-matching key the personal fields are cleared unconditionally,
                        // whatever they held.
                        foreach (var emergencyContact in shooter.EmergencyContacts)
                        {
                            emergencyContact.PhoneNumber = "";
                        }

                        shooter.BirthDate = "";
                        shooter.Phone = "";
                        shooter.Phone2 = "";
                        shooter.Email = "";
                        shooter.Credentials.Username = "";
                        shooter.Credentials.HashedPassword = "";
                        shooter.Extra.MerelSharp = "";
                    }
                }

                // These change queries use the same window as the shooters, from lastSyncDateTime
                // up to now.
                var deletedMembers = await dbContext.MemberChangedDate.GetMemberChangedDateAsync(lastSyncDateTime, DateTime.Now);
                var attendances = await dbContext.Attendance.GetChangedByDateAsync(lastSyncDateTime, DateTime.Now);
                var calibers = await dbContext.Caliber.GetAllAsync();
                var caliberTypes = await dbContext.CaliberTypes.GetAllAsync();
                var ammoCategories = await dbContext.AmmunitionCategories.GetAllAsync();
                var ammoData = await dbContext.Ammunition.GetAllAsync();
                var walletTransactions = await dbContext.WalletTransactionHistory.GetAllAsync();
                var salesData = await dbContext.SalesData.GetAllAsync();
                var attendanceHistory = await dbContext.AttendanceHistory.GetChangedByDateAsync(lastSyncDateTime, DateTime.Now);
                var attendancesChanged = await dbContext.Attendance.GetChangedByDateAsync(lastSyncDateTime, DateTime.Now);
                // Only the number of changed attendances is sent, in AttendanceChanged.
                var attendancesChangedInt = attendancesChanged.Count;
                var attendanceStatusTypes = await dbContext.AttendanceStatusTypes.GetAllAsync();
                var memberCategories = await dbContext.MemberCategories.GetAllAsync();
                var targets = await dbContext.Target.GetAllAsync();
                var userRoles = await dbContext.UserRoles.GetAllAsync();
                var weaponCategories = await dbContext.WeaponCategories.GetAllAsync();
                var sytarexResults = await dbContext.SytarexResults.GetAllAsync();
                var weaponTypes = await dbContext.WeaponTypes.GetAllAsync();
                var userTagTypes = await dbContext.UserTagTypes.GetAllAsync();
                var userTags = await dbContext.UserTags.GetAllAsync();
                var weapons = await dbContext.Weapons.GetAllAsync();
                var introduceeRegisters = await dbContext.IntroduceeRegister.GetAllAsync();
                var weaponHandoutHistories = await dbContext.WeaponsHandoutHistory.GetAllAsync();
                var sytarexTypes = await dbContext.SytarexTypes.GetAllAsync();
                var sytarexCards = await dbContext.SytarexCards.GetAllAsync();
                var preferences = await dbContext.Setting.GetAllAsync();
                // Only these six named settings go to the client, and all other rows of the
                // settings table are dropped.
                preferences = preferences.Where(i => i.Name == "OpenKassaAutomatisch" || i.Name == "AutoEindkassaOpMiddernacht" || i.Name == "WebbasisWeergaveBannersGekozen" || i.Name == "WebbasisWeergaveBannersTekstAfbeelding" || i.Name == "WebbasisWeergaveBannersGekozenTekst" || i.Name == "WebbasisWeergaveBannersGekozenAfbeelding").ToList();

                string macAddress = string.Empty;
                string ipAddress = GetLocalIpAddress();
                string hostName = Environment.MachineName;

                try
                {
                    // Takes the first interface that is up and is not loopback, in the order the
                    // OS reports them.
                    var nic = NetworkInterface.GetAllNetworkInterfaces()
                      .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

                    // PhysicalAddress.ToString yields the hex digits with no separators. If no
                    // interface qualifies, macAddress stays empty.
                    if (nic != null) macAddress = nic.GetPhysicalAddress().ToString();
                }
                catch
                {
                    // Any failure while reading the interfaces is reported as "---" instead of
                    // failing the request.
                    macAddress = "---";
                }

                var userSettings = await dbContext.UserSettings.GetAllAsync();

                // Picks this computer's "IPAddress" row from the user settings, or null when it
                // has none.
                var userSetting = userSettings.Where(i => i.ComputerName == Environment.MachineName && i.Name == "IPAddress") == null ?  null : userSettings.Where(i => i.ComputerName == Environment.MachineName && i.Name == "IPAddress").FirstOrDefault();

                // The row sent to the client carries the address found above, not the stored one.
                if (userSetting != null) userSetting.Value = ipAddress;


                // SalesDataHistory is not set here. The matching-version branch below fills it.
                var response = new DeltaSyncData
                {
                    ApiMethod = req.ApiMethod,
                    Shooters = shooters,
                    DeletedMembers = deletedMembers,
                    LastSync = lastSyncDateTime,
                    Attendances = attendances,
                    AttendanceHistory = attendanceHistory,
                    Calibers = calibers,
                    CaliberTypes = caliberTypes,
                    AmmunitionCategories = ammoCategories,
                    Ammunition = ammoData,
                    WalletTransactionHistory = walletTransactions,
                    AttendanceChanged = attendancesChangedInt,
                    AttendanceStatusTypes = attendanceStatusTypes,
                    MemberCategories = memberCategories,
                    Targets = targets,
                    UserRoles = userRoles,
                    WeaponCategories = weaponCategories,
                    SytarexResults = sytarexResults,
                    WeaponTypes = weaponTypes,
                    UserTagTypes = userTagTypes,
                    UserTags = userTags,
                    Weapons = weapons,
                    IntroduceeRegisters = introduceeRegisters,
                    WeaponHandoutHistory = weaponHandoutHistories,
                    SytarexTypes = sytarexTypes,
                    SytarexCards = sytarexCards,
                    Preferences = preferences,
                    UserMacAddress = macAddress,
                    UserComputerName = hostName,
                    UserSettings = userSetting != null ? new List<UserSettings> { userSetting } : userSettings
                };

                // When the versions differ, every list is replaced with an empty one, but only the
                // literal "ApiVersionOutdated" is sent back.
                if (req.ApiVersion != response.ApiVersion)
                {
                    response.Shooters = new List<ShooterDataModel>();
                    response.DeletedMembers = new List<MemberChangedDateResponse>();
                    response.Attendances = new List<Attendance>();
                    response.AttendanceHistory = new List<AttendanceHistory>();
                    response.Calibers = new List<Caliber>();
                    response.CaliberTypes = new List<CaliberTypes>();
                    response.AmmunitionCategories = new List<AmmunitionCategories>();
                    response.Ammunition = new List<Ammunition>();
                    response.WalletTransactionHistory = new List<WalletTransactionHistory>();
                    response.SalesDataHistory = new List<SalesDataHistory>();
                    response.AttendanceChanged = 0;
                    response.AttendanceStatusTypes = new List<AttendanceStatusType>();
                    response.MemberCategories = new List<MemberCategories>();
                    response.Targets = new List<Target>();
                    response.UserRoles = new List<UserRoles>();
                    response.WeaponCategories = new List<WeaponCategory>();
                    response.SytarexResults = new List<SytarexResults>();
                    response.WeaponTypes = new List<WeaponTypes>();
                    response.UserTagTypes = new List<UserTagTypes>();
                    response.UserTags = new List<UserTags>();
                    response.Weapons = new List<Weapons>();
                    response.IntroduceeRegisters = new List<IntroduceeRegister>();
                    response.WeaponHandoutHistory = new List<WeaponsHandoutHistory>();
                    response.SytarexTypes = new List<SytarexTypes>();
                    response.SytarexCards = new List<SytarexCards>();
                    response.Preferences = new List<Setting>();
                    response.UserSettings = new List<UserSettings>();
                    responseString = "ApiVersionOutdated";
                } else
                {

                    // A full resend sends the sales picked by GetChangedByYear instead of a date
                    // range.
                    if (lastSyncDateTime.Year == 2000)
                    {
                        response.SalesDataHistory = await dbContext.SalesData.GetChangedByYear();
                    }
                    else
                    {
                        // An incremental sync takes the sales changed in the window, plus every
                        // sale of each shooter sent in this reply.
                        response.SalesDataHistory = await dbContext.SalesData.GetChangedByDateAsync(lastSyncDateTime, DateTime.Now);

                        foreach (var shooter in shooters) {
                            response.SalesDataHistory.AddRange(await dbContext.SalesData.GetSalesDataByMemberId(shooter.Id));
                        }

                        // A sale returned by both queries appears twice, and DistinctBy keeps only
                        // its first occurrence by Id.
                        response.SalesDataHistory = response.SalesDataHistory.DistinctBy(i => i.Id).ToList();
                    }

                    // Swapping ";" back to "+" lets a key whose plus signs were sent as semicolons
                    // still compare equal.
                    var myKey = req.Key.Replace(";", "+");
                    var tsckey = "fmbqP1h7UlMes/4Pcr0ltt6iRJzMQnZujmaGJOrK7b8=";
                    // The comparison value is decrypted with
                    // AppSettings.Instance.GeneratedPassword on each request.
                    var decryptedKey = AesEncryption.DecryptString(tsckey, AppSettings.Instance.GeneratedPassword);

                    if (myKey == decryptedKey)
                    {
                        // A matching key gets a fixed tagged marker and a colon put in front of
                        // the JSON, so that client must strip the prefix before parsing.
                        responseString = "<tsc>dmVycmVjaHR6b0B0YXhpc29mdHdhcmUubmw=</tsc>:" + JsonConvert.SerializeObject(response);
                    }
                    else
                    {
                        responseString = JsonConvert.SerializeObject(response);
                    }
                }
                break;

            case "UpdateData":
                
                // Only ApiMethod is filled in, so the reply carries no data lists.
                var delUserResponse = new DeltaSyncData
                {
                    ApiMethod = req.ApiMethod,
                };
                
                // A version mismatch returns the same literal marker as GetChangedDataApi.
                if (req.ApiVersion != delUserResponse.ApiVersion)
                {
                    responseString = "ApiVersionOutdated";
                }
                else
                {
                    // The popup only shows locally that the call arrived. No data is changed in
                    // this branch.
                    PopUps.ShowMessage(Enums.PopUpTypes.Information, "Server", "UpdateData invoked", 5);

                    responseString = JsonConvert.SerializeObject(delUserResponse);
                }
                break;

            case "UpdateSyncTime":

                // The popup appears before the update runs, so it shows even when the write fails.
                PopUps.ShowMessage(Enums.PopUpTypes.Information, "Server", "UpdateSyncTime invoked", 5);

                try
                {
                    // Stores the current local time in current-culture format, which the next
                    // GetChangedDataApi call parses as its lower bound.
                    await dbContext.Setting.UpdateAsync("LastSync", DateTime.Now.ToString());
                    responseString = "Synctijd geupdate";
                } catch {
                    // A failed write is reported in the body only, and the status code stays 200.
                    responseString = "Database blokkade";
                }
                break;
        }

        // Every outcome, including version mismatches, failed writes and unknown methods, is
        // reported with 200 OK.
        context.Response.StatusCode = (int)HttpStatusCode.OK;
        // The content type is JSON even when the body is a plain status string or carries the
        // marker prefix.
        context.Response.ContentType = "application/json";
        // The text is sent as UTF-8 bytes with no byte-order mark.
        await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(responseString));
    }
}
