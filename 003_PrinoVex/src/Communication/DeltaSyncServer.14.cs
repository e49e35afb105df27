/*
 * Answers delta-sync requests that arrive over TCP. It first checks that the decrypted Cusid
 * matches TcpListenerPage.Databaseconn, then picks a branch by the request's Type. Each branch
 * reads members or reference tables through the database services and builds a JSON string, then
 * runs the same exchange on the client's socket: send the wrapped AES key, wait for a short reply,
 * send the encrypted payload. Progress goes to the matching entry in
 * ProviderDeltaSyncServer.DeltaSyncClients through a local helper that never throws. The instance
 * field count is shared by the progress loops of two branches, and any exception is logged and
 * turned into "failed".
 */
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Security.Cryptography;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Communication.Models;
using PrinoVex.ErrorHandling.Exceptions;
using PrinoVex.ErrorHandling;
using PrinoVex.Database.Services;
using PrinoVex.Setup;
using PrinoVex.Security;

namespace PrinoVex.Communication;

partial class DeltaSyncServer
{
    /// <summary>
    /// Instance field read by the method's final return. The first branch declares a local with the
    /// same name for its encrypted bytes, which hides this field only inside that block.
    /// </summary>
    string temp = "";
    /// <summary>
    /// Progress counter shared by the member loops of the GetMemberMultipleData and
    /// GetMemberMultipleChangedDatesLastWeek branches. It is incremented before each percentage is
    /// computed and is never reset in this method, so its value carries over between calls on the
    /// same instance.
    /// </summary>
    int count = 0;

    /// <summary>
    /// Handles one JSON request. The request must deserialize to RequestDeltaSyncClientConnect and
    /// carry the TcpClient, the keys and the LastSyncDateData that the branches use. Early
    /// rejections (wrong database id, unknown Type, any exception) return "failed" and write
    /// nothing to the socket. Handled branches deliver their data by writing it to the socket.
    /// </summary>
    async Task<string> RequestDataAsync(string request)
    {
        // One try covers parsing, every database read and every socket send, so a failure at any
        // stage ends in the catch at the bottom rather than reaching the caller.
        try
        {
            // Placeholder that every branch overwrites with a JSON payload or with "failed" before
            // anything is sent.
            string result = "success";
            // Never reassigned in this method, so every if (!IsServerRequest) block below runs and
            // the socket exchange always happens.
            bool IsServerRequest = false;
            // Static local function, so it cannot capture request state. It pushes an anonymous
            // object with DeltaSyncState and DeltaSyncPercentage to one broadcast client. Its
            // empty catch swallows every failure, including a null client passed from a
            // FirstOrDefault lookup, so a missing or disconnected progress listener never stops
            // the sync.
            static void ProgressPercentage(double e, DeltaSyncBroadcastClient value)
            {
                try
                {
                    value.SendData(new
                    {
                        DeltaSyncState = true,
                        DeltaSyncPercentage = e
                    });
                }
                catch
                {
                }
            }

            // A null or malformed request makes Deserialize throw, and the outer catch turns that
            // into "failed". Identif decrypts to the session id used to find the progress
            // listener, and Cusid decrypts to the database id checked next.
            RequestDeltaSyncClientConnect createinitdata = JsonSerializer.Deserialize<RequestDeltaSyncClientConnect>(request); string Custiden = StringCipher.Decrypt(createinitdata.Identif), Cinide = StringCipher.Decrypt(createinitdata.Cusid);
            // Rejects requests meant for another database before any database read or socket
            // write, so the client receives nothing on the socket.
            if (TcpListenerPage.Databaseconn != Cinide)
            {
                return "failed";
            }

            // Falls back to an empty JSON array when there are no settings. If the chosen
            // setting's PrintingLayouts is null, this variable becomes null.
            string? jsonLayouts = "[]";
            List<Setting> settings = await new SettingsService().GetAll();
            if (settings != null && settings.Any())
            {
                var defaultSetting = settings.FirstOrDefault(s => s.IsDefault);

                // The setting flagged IsDefault wins, and with none flagged the first in list
                // order is used. For example, settings [A, B(IsDefault)] give B's layouts, while
                // [A, B] give A's.
                var selectedSetting = defaultSetting ?? settings.First();

                jsonLayouts = selectedSetting.PrintingLayouts;
            }

            // Type strings are matched exactly and case-sensitively. The default arm handles every
            // unknown value even though it is listed first.
            switch (createinitdata.Type)
            {
                default:
                    {
                        return "failed";
                    }
                // Full member sync. It updates members from their recorded changed dates, gathers
                // every reference table changed since the client's per-table sync dates, rebuilds
                // each requested member with photos, files and emails from the database, and sends
                // everything as one payload.
                case "GetMemberMultipleData":
                    {
                        if (createinitdata.RequestData != null)
                        {
                            // Case-insensitive property names let the decrypted member list bind
                            // even when its JSON casing differs from ShooterDataModel.
                            // WriteIndented has no effect on reading.
                            var options = new JsonSerializerOptions
                            {
                                PropertyNameCaseInsensitive = true,
                                WriteIndented = true
                            };
                            HelperFunctions.Logging.Log("Creating DeltaSync");
                            // RequestData is decrypted before deserializing. A decrypt or JSON
                            // failure escapes to the outer catch and returns "failed" without any
                            // socket write.
                            List<ShooterDataModel> shooterDataModels = StringCipher.Decrypt(createinitdata.RequestData).DeserializeTo<List<ShooterDataModel>>(options);
                            HelperFunctions.Logging.Log($"Deserialized {shooterDataModels.Count} shooters.");
                            NetworkStream stream = null;

                            stream = new NetworkStreamBuffered(createinitdata.TcpClient.GetStream(), true);

                            HelperFunctions.Logging.Log("Transfering images from shooters");
                            // Looks up the progress listener by the decrypted session id. When
                            // none matches, the loop below simply skips its progress updates.
                            DeltaSyncBroadcastClient client = ProviderDeltaSyncServer.DeltaSyncClients.FirstOrDefault(e => e.UniqueIdentifierSessionClient == Custiden);
                            foreach (ShooterDataModel clientData in shooterDataModels)
                            {
                                // Everything for one member sits in this try, so a failing photo
                                // read or update skips only the rest of that member. The matching
                                // catch is empty and logs nothing.
                                try
                                {
                                    if (client != null)
                                        ProgressPercentage(Math.Round(((double)++count / shooterDataModels.Count) * 25.0, 0), client);

                                    HelperFunctions.Logging.Log($"Transfering images for {clientData.ShooterMzNumber} ({clientData.Firstname} {clientData.Lastname}) ({clientData.OriginalProfilePhotoUrl})");
                                    // When the path is not a directory, the original photo file is
                                    // read into base64, and a directory path is cleared instead. A
                                    // missing file makes ReadAllBytes throw, and the catch then
                                    // skips the rest of this member, including its changed-dates
                                    // pass.
                                    if (!string.IsNullOrEmpty(clientData.OriginalProfilePhotoUrl))
                                    {
                                        if (!Directory.Exists(clientData.OriginalProfilePhotoUrl))
                                        {
                                            clientData.OriginalProfilePhotoById = Convert.ToBase64String(File.ReadAllBytes(clientData.OriginalProfilePhotoUrl));
                                        }
                                        else
                                        {
                                            clientData.OriginalProfilePhotoUrl = null;
                                        }

                                        clientData.OriginalProfilePhotoUrl = Path.GetFileName(clientData.OriginalProfilePhotoUrl);
                                    }
                                    // Runs whatever happened above, so from here the incoming
                                    // model carries the original photo only as base64 in
                                    // OriginalProfilePhotoById, never as a path.
                                    clientData.OriginalProfilePhotoUrl = null;

                                    // Same directory test for the current photo. Here the path is
                                    // left in place after its bytes are read.
                                    if (!string.IsNullOrEmpty(clientData.ProfilePhotoUrl))
                                        if (!Directory.Exists(clientData.ProfilePhotoUrl))
                                        {
                                            clientData.ProfilePhotoById = Convert.ToBase64String(File.ReadAllBytes(clientData.ProfilePhotoUrl));
                                        }
                                        else
                                            clientData.ProfilePhotoUrl = null;

                                    // For each changed-date entry recorded for this account, the
                                    // member is reloaded and saved through HandleUpdateNewMember
                                    // with its McdNumber replaced by McdNumberRetrieved. A null
                                    // McdNumberRetrieved saves a null McdNumber.
                                    var NewShooterChanges = await new MemberService().GetSelectedMemberChangedDatesAsync(clientData.ShooterAccountId);
                                    foreach (var Shooterchangeddate in NewShooterChanges)
                                    {
                                        var ConvertedData = await new MemberService().GetSelectedShooter(Shooterchangeddate.ShooterAccountId);

                                        if (ConvertedData is not null)
                                        {
                                            // Both values are captured before the update so the
                                            // loaded object can be put back afterwards.
                                            string originalMcd = ConvertedData.McdNumber;
                                            string originalDateChange = ConvertedData.DateChange;
                                            ConvertedData.McdNumber = Shooterchangeddate.McdNumberRetrieved?.ToString();
                                            await new MemberService().HandleUpdateNewMember(ConvertedData, true);
                                            // The restore happens after the update call has
                                            // already run with the substituted McdNumber, so it
                                            // changes only this in-memory object.
                                            ConvertedData.McdNumber = originalMcd;
                                            ConvertedData.DateChange = originalDateChange;
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }

                            // Attendance is the only table filtered by its service. Every table
                            // below is loaded in full and filtered in memory.
                            var AttendanceChanges = await new AttendanceService().GetAttendancesSinceDate(createinitdata.LastSyncDateData.AttendanceChangedDate);
                            HelperFunctions.Logging.Log($"Attendance Entries since {createinitdata.LastSyncDateData.AttendanceChangedDate}: {AttendanceChanges.Count}");

                            // The same pattern repeats for each table below. Load all rows and log
                            // the total (labelled "since" although it is unfiltered). Keep rows
                            // whose ChangeDate, converted with ConvertToNetworkFormat, is at or
                            // after the client's sync date for that table, then log the filtered
                            // count.
                            var calibers = await new CaliberService().GetAll();

                            HelperFunctions.Logging.Log($"Caliber Entries since {createinitdata.LastSyncDateData.CaliberChangedDate}: {calibers.Count}");

                            // The >= makes the cutoff inclusive, so a row whose ChangeDate equals
                            // the stored sync date is sent again. For example, with a last sync at
                            // 10:00, rows changed at 10:00 or later are included and a row changed
                            // at 9:59 is not.
                            var Calibers = calibers.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.CaliberChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered Caliber Entries since {createinitdata.LastSyncDateData.CaliberChangedDate}: {Calibers.Count}");

                            var caliberTypes = await new CaliberTypesService().GetAll();

                            HelperFunctions.Logging.Log($"CaliberType Entries since {createinitdata.LastSyncDateData.CaliberTypeChangedDate}: {caliberTypes.Count}");

                            var CaliberType = caliberTypes.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.CaliberTypeChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered CaliberType Entries since {createinitdata.LastSyncDateData.CaliberTypeChangedDate}: {CaliberType.Count}");

                            var ammunitionCategories = await new AmmunitionCategoriesService().GetAll();

                            HelperFunctions.Logging.Log($"AmmunitionCategories Entries since {createinitdata.LastSyncDateData.AmmunitionCategoriesChangedDate}: {ammunitionCategories.Count}");

                            var AmmunitionCategories = ammunitionCategories.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.AmmunitionCategoriesChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered AmmunitionCategories Entries since {createinitdata.LastSyncDateData.AmmunitionCategoriesChangedDate}: {AmmunitionCategories.Count}");

                            var ammunition = await new AmmunitionService().GetAll();

                            HelperFunctions.Logging.Log($"Ammunition Entries since {createinitdata.LastSyncDateData.AmmunitionChangedDate}: {ammunition.Count}");

                            var Ammunition = ammunition.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.AmmunitionChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered Ammunition Entries since {createinitdata.LastSyncDateData.AmmunitionChangedDate}: {Ammunition.Count}");

                            // Transaction histories are loaded through GetAllTransactions instead
                            // of GetAll but are filtered in the same inclusive way.
                            var walletTransactionHistory = await new WalletTransactionHistoryService().GetAllTransactions();

                            HelperFunctions.Logging.Log($"WalletTransactionHistory Entries since {createinitdata.LastSyncDateData.WalletTransactionHistoryChangedDate}: {walletTransactionHistory.Count}");

                            var WalletTransactionHistory = walletTransactionHistory.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.WalletTransactionHistoryChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered WalletTransactionHistory Entries since {createinitdata.LastSyncDateData.WalletTransactionHistoryChangedDate}: {WalletTransactionHistory.Count}");

                            var salesDataHistory = await new SalesHistoryService().GetAllTransactions();

                            HelperFunctions.Logging.Log($"SalesDataHistory Entries since {createinitdata.LastSyncDateData.SalesDataHistoryChangedDate}: {salesDataHistory.Count}");

                            var SalesDataHistory = salesDataHistory.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.SalesDataHistoryChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered SaleDataHistory Entries since {createinitdata.LastSyncDateData.SalesDataHistoryChangedDate}: {SalesDataHistory.Count}");

                            // Attendance history is filtered here in memory. The attendance rows
                            // themselves come from the service-side query above.
                            var attendancesHistory = await new AttendanceHistoryService().GetAttendancesHistories();

                            HelperFunctions.Logging.Log($"AttendanceHistory Entries since {createinitdata.LastSyncDateData.AttendanceHistoryChangedDate}: {attendancesHistory.Count}");

                            var AttendanceHistory = attendancesHistory.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.AttendanceHistoryChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered AttendanceHistory Entries since {createinitdata.LastSyncDateData.AttendanceHistoryChangedDate}: {AttendanceHistory.Count}");

                            var attendanceStatusType = await new AttendanceStatusTypeService().GetAll();

                            HelperFunctions.Logging.Log($"AttendanceStatusType Entries since {createinitdata.LastSyncDateData.AttendanceStatusTypeChangedDate}: {attendanceStatusType.Count}");

                            var AttendanceStatusType = attendanceStatusType.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.AttendanceStatusTypeChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered AttendanceStatusType Entries since {createinitdata.LastSyncDateData.AttendanceStatusTypeChangedDate}: {AttendanceStatusType.Count}");

                            var memberCategories = await new MemberCategoriesService().GetAll();

                            HelperFunctions.Logging.Log($"MemberCategories Entries since {createinitdata.LastSyncDateData.MemberCategoriesChangedDate}: {memberCategories.Count}");

                            var MemberCategories = memberCategories.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.MemberCategoriesChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered MemberCategories Entries since {createinitdata.LastSyncDateData.MemberCategoriesChangedDate}: {MemberCategories.Count}");

                            // Targets, user roles and the tables after them follow the same load,
                            // log, filter, log sequence. Each uses its own field of
                            // LastSyncDateData.
                            var target = await new TargetService().GetAllTargets();

                            HelperFunctions.Logging.Log($"Target Entries since {createinitdata.LastSyncDateData.TargetChangedDate}: {target.Count}");

                            var Target = target.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.TargetChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered Target Entries since {createinitdata.LastSyncDateData.TargetChangedDate}: {Target.Count}");

                            var userRoles = await new UserRolesService().GetAllUserRoles();

                            HelperFunctions.Logging.Log($"UserRoles Entries since {createinitdata.LastSyncDateData.UserRolesChangedDate}: {userRoles.Count}");

                            var UserRoles = userRoles.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.UserRolesChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered UserRoles Entries since {createinitdata.LastSyncDateData.UserRolesChangedDate}: {UserRoles.Count}");

                            var weaponCategory = await new WeaponCategoryService().GetAll();

                            HelperFunctions.Logging.Log($"WeaponCategory Entries since {createinitdata.LastSyncDateData.WeaponCategoryChangedDate}: {weaponCategory.Count}");

                            var WeaponCategory = weaponCategory.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.WeaponCategoryChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered WeaponCategory Entries since {createinitdata.LastSyncDateData.WeaponCategoryChangedDate}: {WeaponCategory.Count}");

                            var sytarexResults = await new SytarexResultsService().GetAllSytarexResults();

                            HelperFunctions.Logging.Log($"SytarexResults Entries since {createinitdata.LastSyncDateData.SytarexResultsChangedDate}: {sytarexResults.Count}");

                            var SytarexResults = sytarexResults.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.SytarexResultsChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered SytarexResults Entries since {createinitdata.LastSyncDateData.SytarexResultsChangedDate}: {SytarexResults.Count}");

                            var weaponTypes = await new WeaponTypesService().GetAllWeaponTypes();

                            HelperFunctions.Logging.Log($"WeaponTypes Entries since {createinitdata.LastSyncDateData.WeaponTypesChangedDate}: {weaponTypes.Count}");

                            var WeaponTypes = weaponTypes.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.WeaponTypesChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered WeaponTypes Entries since {createinitdata.LastSyncDateData.WeaponTypesChangedDate}: {WeaponTypes.Count}");

                            var userTagTypes = await new UserTagTypesService().GetAllTypes();

                            HelperFunctions.Logging.Log($"UserTagTypes Entries since {createinitdata.LastSyncDateData.UserTagTypesChangedDate}: {userTagTypes.Count}");

                            var UserTagTypes = userTagTypes.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.UserTagTypesChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered UserTagTypes Entries since {createinitdata.LastSyncDateData.UserTagTypesChangedDate}: {UserTagTypes.Count}");

                            var userTags = await new UserTagsService().GetUserTags();

                            HelperFunctions.Logging.Log($"UserTags Entries since {createinitdata.LastSyncDateData.UserTagsChangedDate}: {userTags.Count}");

                            var UserTags = userTags.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.UserTagsChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered UserTags Entries since {createinitdata.LastSyncDateData.UserTagsChangedDate}: {UserTags.Count}");

                            var weapons = await new WeaponsService().GetAll();

                            HelperFunctions.Logging.Log($"Weapons Entries since {createinitdata.LastSyncDateData.WeaponsChangedDate}: {weapons.Count}");

                            var Weapons = weapons.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.WeaponsChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered Weapons Entries since {createinitdata.LastSyncDateData.WeaponsChangedDate}: {Weapons.Count}");

                            var canteenItems = await new CanteenItemsService().GetAll();

                            HelperFunctions.Logging.Log($"CanteenItems Entries since {createinitdata.LastSyncDateData.CanteenItemsChangedDate}: {canteenItems.Count}");

                            var CanteenItems = canteenItems.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.CanteenItemsChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered CanteenItems Entries since {createinitdata.LastSyncDateData.UserTagsChangedDate}: {CanteenItems.Count}");

                            var introduceeRegister = await new IntroduceeRegisterService().GetAllIntroducees();

                            HelperFunctions.Logging.Log($"IntroduceeRegister Entries since {createinitdata.LastSyncDateData.IntroduceeRegisterChangedDate}: {introduceeRegister.Count}");

                            var IntroduceeRegister = introduceeRegister.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.IntroduceeRegisterChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered IntroduceeRegister Entries since {createinitdata.LastSyncDateData.IntroduceeRegisterChangedDate}: {IntroduceeRegister.Count}");

                            var weaponsHandoutHistory = await new WeaponsHandoutHistoryService().GetWeaponsHandoutHistory();

                            HelperFunctions.Logging.Log($"WeaponsHandoutHistory Entries since {createinitdata.LastSyncDateData.WeaponsHandoutHistoryChangedDate}: {weaponsHandoutHistory.Count}");

                            var WeaponsHandoutHistory = weaponsHandoutHistory.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.WeaponsHandoutHistoryChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered WeaponsHandoutHistory Entries since {createinitdata.LastSyncDateData.WeaponsHandoutHistoryChangedDate}: {WeaponsHandoutHistory.Count}");

                            var sytarexTypes = await new SytarexTypeService().GetAllSytarexTypes();

                            HelperFunctions.Logging.Log($"SytarexTypes Entries since {createinitdata.LastSyncDateData.SytarexResultsChangedDate}: {sytarexTypes.Count}");

                            var SytarexTypes = sytarexTypes.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.SytarexResultsChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered SytarexTypes Entries since {createinitdata.LastSyncDateData.SytarexResultsChangedDate}: {SytarexTypes.Count}");

                            var sytarexCards = await new SytarexCardService().GetAllCardsFull();

                            HelperFunctions.Logging.Log($"SytarexCards Entries since {createinitdata.LastSyncDateData.SytarexCardsChangedDate}: {sytarexCards.Count}");

                            var SytarexCards = sytarexCards.Where(e => e.ChangeDate.ConvertToNetworkFormat() >= createinitdata.LastSyncDateData.SytarexCardsChangedDate).ToList();

                            HelperFunctions.Logging.Log($"Filtered SytarexCards Entries since {createinitdata.LastSyncDateData.SytarexCardsChangedDate}: {SytarexCards.Count}");

                            // Logs the serialized byte count of the layouts together with the full
                            // layout text.
                            HelperFunctions.Logging.Log($"Layouts {jsonLayouts.SerializeToBytes(JsonSerializerOptions.Default).Count()} {jsonLayouts}");

                            // The members sent back come from this list, rebuilt from the
                            // database, not from the incoming models changed in the first pass.
                            var collected = new List<ShooterDataModel>();

                            #region shooterlist collection
                            // Second pass over the same incoming list. Its try covers each member
                            // separately, so one failure drops only that member.
                            foreach (ShooterDataModel shooterData in shooterDataModels)
                            {
                                try
                                {
                                    // Waits 15 ms before each member's queries. For example, 200
                                    // members add at least 3 seconds to this pass.
                                    await Task.Delay(15);
                                    HelperFunctions.Logging.Log($"Collecting Info for {shooterData.ShooterMzNumber} ({shooterData.Firstname} {shooterData.Lastname}) ({shooterData.OriginalProfilePhotoUrl})");

                                    // Looks the member up by ShooterMzNumber converted with
                                    // ToInt32, whereas the first pass used ShooterAccountId. A
                                    // conversion failure is caught below and logged.
                                    ShooterDataModel foundClient = await new MemberService().GetSelectedShooter(shooterData.ShooterMzNumber.ToInt32());

                                    HelperFunctions.Logging.Log($"Found third party");
                                    // A member missing from the database is left out silently,
                                    // apart from the log line just written.
                                    if (foundClient != null)
                                    {
                                        // Both photo tests are combined here, so null, empty and
                                        // directory paths all clear the URL. A file path becomes
                                        // base64 plus just its file name: a path ending in
                                        // photos/12.jpg leaves 12.jpg.
                                        if (!string.IsNullOrEmpty(foundClient.OriginalProfilePhotoUrl) && !Directory.Exists(foundClient.OriginalProfilePhotoUrl))
                                        {
                                            foundClient.OriginalProfilePhotoById = Convert.ToBase64String(File.ReadAllBytes(foundClient.OriginalProfilePhotoUrl));

                                            foundClient.OriginalProfilePhotoUrl = Path.GetFileName(foundClient.OriginalProfilePhotoUrl);
                                        }
                                        else
                                            foundClient.OriginalProfilePhotoUrl = null;

                                        // The current photo keeps its full path after encoding,
                                        // unlike the original photo above.
                                        if (!string.IsNullOrEmpty(foundClient.ProfilePhotoUrl) && !Directory.Exists(foundClient.ProfilePhotoUrl))
                                            foundClient.ProfilePhotoById = Convert.ToBase64String(File.ReadAllBytes(foundClient.ProfilePhotoUrl));
                                        else
                                            foundClient.ProfilePhotoUrl = null;
                                        HelperFunctions.Logging.Log($"Checking Customdata");

                                        // A new context is created for every member to read this
                                        // general setting, whose value is a semicolon-separated
                                        // list of category names.
                                        var docSubFolders = new Database.DatabaseContext().GeneralSettings.FirstOrDefault(e => e.SettingName == "GeneralMemberCustomCategoryName");

                                        if (docSubFolders?.SettingValue is not null)
                                        {
                                            // Each category gives one GetMemberFileData call, and
                                            // the results are appended. For example,
                                            // "Licences;Certificates" makes two calls, and a
                                            // trailing semicolon adds a call with an empty
                                            // category name. When the setting is absent,
                                            // ShooterFileData keeps whatever GetSelectedShooter
                                            // loaded.
                                            var categorieSplitted = docSubFolders.SettingValue.Split(";").ToList();
                                            foundClient.ShooterFileData = new List<MemberFileData>();
                                            foreach (var categorieSplit in categorieSplitted)
                                                foundClient.ShooterFileData.AddRange(await new MemberService().GetMemberFileData(categorieSplit, foundClient.ShooterAccountId, true));
                                        }
                                        HelperFunctions.Logging.Log($"Checking emails");
                                        // The email list is always reset, so a member with no
                                        // email files is sent with an empty list rather than null.
                                        foundClient.EmailsFileData = new List<MemberEmailsFileData>();
                                        // Email data is fetched per email file id and concatenated
                                        // in the order GetMemberEmailFiles returns them.
                                        var AllEmails = await new MemberService().GetMemberEmailFiles(foundClient.ShooterAccountId);
                                        foreach (var file in AllEmails)
                                        {
                                            foundClient.EmailsFileData.AddRange(await new MemberService().GetMemberEmailsFileData(file.Id, false, true));
                                        }

                                        HelperFunctions.Logging.Log($"Converting memberdata to json format");
                                        var MegaConvertedData = foundClient;
                                        // When any attendance changed since the client's date,
                                        // every collected member gets the same whole
                                        // AttendanceChanges list, not a per-member subset. The
                                        // new() on the next line is replaced at once.
                                        if(AttendanceChanges.Count != 0)
                                        {
                                            MegaConvertedData.Attendances = new();
                                            MegaConvertedData.Attendances = AttendanceChanges;
                                        }
                                        collected.Add(MegaConvertedData);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Only the exception message is logged, and the member is left
                                    // out of the result.
                                    HelperFunctions.Logging.Log($"Failed to collect: {ex.Message}");
                                }
                            }
                            #endregion

                            HelperFunctions.Logging.Log("Ended DeltaSync");

                            // These property names become the JSON names of the payload, so
                            // renaming one changes what is sent. NewData and AttendancesData are
                            // always empty lists here, and attendance rows travel inside each
                            // member instead. OvDays and OvHours take the first setting in list
                            // order, which may differ from the IsDefault setting chosen for
                            // SetPrintingLayouts. With no settings, both are null.
                            result = new
                            {
                                OriginalData = collected,
                                NewData = new List<ShooterDataModel>(),
                                CalibersData = Calibers,
                                CaliberTypesData = CaliberType,
                                AmmunitionCategoriesData = AmmunitionCategories,
                                AmmunitionData = Ammunition,
                                WalletsTransactionHistoriesData = WalletTransactionHistory,
                                SalesHistoriesData = SalesDataHistory,
                                AttendancesHistoriesData = AttendanceHistory,
                                AttendancesData = new List<Attendance>(),
                                AttendancesStatusTypesData = AttendanceStatusType,
                                MemberCategoriesData = MemberCategories,
                                TargetData = Target,
                                UserRolesData = UserRoles,
                                WeaponCategoryData = WeaponCategory,
                                SytarexResultsData = SytarexResults,
                                WeaponTypesData = WeaponTypes,
                                UserTagTypesData = UserTagTypes,
                                UserTagsData = UserTags,
                                WeaponsData = Weapons,
                                CardItemsData = CanteenItems,
                                IntroduceeRegisterData = IntroduceeRegister,
                                WeaponsHandoutHistoriesData = WeaponsHandoutHistory,
                                SytarexTypeData = SytarexTypes,
                                SytarexCardsData = SytarexCards,
                                OvDays = settings.Select(e=>e.OpeningDays).FirstOrDefault(),
                                OvHours = settings.Select(e=>e.OpeningHours).FirstOrDefault(),
                                SetPrintingLayouts = jsonLayouts,
                                UserSettings = await new UserSettingService().GetAll()
                            }.SerializeToString();
                        }
                        else
                        {
                            // A null RequestData still goes through the socket exchange below, so
                            // the client receives an encrypted "failed".
                            result = "failed";
                        }

                        if (!IsServerRequest)
                        {
                            // Fixed 50% mark after the 0–25 member phase. The lookup may return
                            // null, which the helper swallows.
                            ProgressPercentage(50, ProviderDeltaSyncServer.DeltaSyncClients.FirstOrDefault(e => e.UniqueIdentifierSessionClient == Custiden));

                            HelperFunctions.Logging.Log($"Writing AES key...");

                            // Step one of the exchange. The AES key is serialized, wrapped by
                            // DeltaSyncKeyWrapper.DoEncrypt with the request's PublicRsaKey, and
                            // sent as UTF-8 text. Every branch below closes with the same three
                            // steps in the same order.
                            await createinitdata.TcpClient.Client.SendAsync(
                                Encoding.UTF8.GetBytes(DeltaSyncKeyWrapper.DoEncrypt(createinitdata.PublicRsaKey, createinitdata.AesKey.SerializeToString(), createinitdata)), SocketFlags.None);
                            HelperFunctions.Logging.Log($"Written AES key");

                            // Step two: waits for the client to send something before the payload
                            // goes out. Up to 4 bytes are read into a throwaway buffer, and their
                            // content is never checked.
                            await createinitdata.TcpClient.Client.ReceiveAsync(new ArraySegment<byte>(new byte[4]), SocketFlags.None);

                            HelperFunctions.Logging.Log($"Writing result to stream...");

                            // Step three: the result string is encrypted with the request's data
                            // and sent as UTF-8 bytes in one SendAsync call. This local hides the
                            // instance field of the same name.
                            var temp = Encoding.UTF8.GetBytes(result.DoEncrypt(createinitdata));
                            HelperFunctions.Logging.Log($"Encrypted data: {temp.Length}");
                            await createinitdata.TcpClient.Client.SendAsync(
                                temp, SocketFlags.None);

                            // Logs the trimmed plaintext length, not the number of encrypted bytes
                            // just sent.
                            HelperFunctions.Logging.Log($"Written {result.Trim().Length}");
                        }
                        break;
                    }

                // RequestData decrypts to a date string, and the attendance rows changed since
                // then are returned. An empty result is sent as "failed". When RequestData is
                // null, nothing is written to the socket.
                case "GetRequestedAttendanceStatusTypesHistory":
                    {
                        if (createinitdata.RequestData != null)
                        {
                            var data = await new AttendanceService().GetAttendancesSinceDate(StringCipher.Decrypt(createinitdata.RequestData).ConvertToNetworkFormat());

                            if (data.Count != 0)
                            {
                                result = data.SerializeToString();
                            }
                            else
                            {
                                result = "failed";
                            }

                            if (!IsServerRequest)
                            {
                                ProgressPercentage(50, ProviderDeltaSyncServer.DeltaSyncClients.FirstOrDefault(e => e.UniqueIdentifierSessionClient == Custiden));

                                HelperFunctions.Logging.Log($"Writing AES key...");

                                await createinitdata.TcpClient.Client.SendAsync(
                                    Encoding.UTF8.GetBytes(DeltaSyncKeyWrapper.DoEncrypt(createinitdata.PublicRsaKey, createinitdata.AesKey.SerializeToString(), createinitdata)), SocketFlags.None);
                                HelperFunctions.Logging.Log($"Written AES key");

                                await createinitdata.TcpClient.Client.ReceiveAsync(new ArraySegment<byte>(new byte[4]), SocketFlags.None);

                                await createinitdata.TcpClient.Client.SendAsync(
                                   Encoding.UTF8.GetBytes(result.DoEncrypt(createinitdata)), SocketFlags.None);

                                HelperFunctions.Logging.Log($"Written {result.Trim().Length}");
                            }
                        }

                        break;
                    }

                // RequestData is passed to ConvertToNetworkFormat as received, without
                // StringCipher.Decrypt, and the attendance history since that point is returned.
                // When RequestData is null, nothing is sent.
                case "GetAttendanceHistory":
                    {
                        if (createinitdata.RequestData != null)
                        {
                            var data = await new AttendanceHistoryService().GetAttendancesHistoriesSinceDate(createinitdata.RequestData.ConvertToNetworkFormat());

                            // Unlike the sibling branches, the 50% progress goes out before the
                            // empty check and outside the IsServerRequest block.
                            ProgressPercentage(50, ProviderDeltaSyncServer.DeltaSyncClients.FirstOrDefault(e => e.UniqueIdentifierSessionClient == Custiden));

                            if (data.Count != 0)
                            {
                                // Logs the byte size and the full JSON of the history list, so a
                                // large history produces a long log line. The list is serialized
                                // again for the result on the next line.
                                HelperFunctions.Logging.Log($"Layouts {data.SerializeToBytes(JsonSerializerOptions.Default).Count()} {data.SerializeToString()}");

                                result = data.SerializeToString();
                            }
                            else
                            {
                                result = "failed";
                            }

                            if (!IsServerRequest)
                            {

                                HelperFunctions.Logging.Log($"Writing AES key...");

                                await createinitdata.TcpClient.Client.SendAsync(
                                    Encoding.UTF8.GetBytes(DeltaSyncKeyWrapper.DoEncrypt(createinitdata.PublicRsaKey, createinitdata.AesKey.SerializeToString(), createinitdata)), SocketFlags.None);
                                HelperFunctions.Logging.Log($"Written AES key");

                                await createinitdata.TcpClient.Client.ReceiveAsync(new ArraySegment<byte>(new byte[4]), SocketFlags.None);

                                await createinitdata.TcpClient.Client.SendAsync(
                                   Encoding.UTF8.GetBytes(result.DoEncrypt(createinitdata)), SocketFlags.None);

                                HelperFunctions.Logging.Log($"Written {result.Trim().Length}");
                            }
                        }

                        break;
                    }

                // For each member the client sends, compares the member's DateChange with the
                // server's stored change date and answers with one status per ShooterMzNumber.
                case "GetMemberChangedDates":
                    {
                        if (createinitdata.RequestData != null)
                        {
                            List<MemberChangedDateResponse> data = new();

                            HelperFunctions.Logging.Log($"Creating DeltaSync");
                            // Uses the JsonSerializer defaults, so property names must match the
                            // model's casing exactly, unlike the case-insensitive options in the
                            // first branch.
                            List<ShooterDataModel> shooterDataModels = JsonSerializer.Deserialize<List<ShooterDataModel>>(StringCipher.Decrypt(createinitdata.RequestData));
                            foreach (ShooterDataModel clientData in shooterDataModels)
                            {
                                HelperFunctions.Logging.Log($"Transfering changed dates of {clientData.ShooterMzNumber} ({clientData.Firstname} {clientData.Lastname})");

                                // Only the date string of the returned tuple is used. A new
                                // context is created for every member.
                                var (_, date) = await new DatabaseContext().GetMemberChangedDate(clientData.ShooterAccountId);

                                MemberChangedDateResponse response = new();
                                response.ShooterMzNumber = clientData.ShooterMzNumber;
                                

                                // This fixed string marks a member the server does not have. Such
                                // entries get NONEXISTENTREMOTE and no Identifier.
                                if (date == "01-01-2000 00:00:00")
                                {
                                    response.Status = RequestDeltaSyncClientStatus.NONEXISTENTREMOTE;
                                }
                                else
                                {
                                    // The client's DateChange and the server's date string are
                                    // both parsed with ToDateTime so they can be compared as
                                    // DateTime values.
                                    DateTime remoteMemberLastSync, clientLastSync = clientData.DateChange.ToDateTime();
                                    string DateChange = date;
                                    // Fetched for every member the server has, whatever the
                                    // resulting status, and returned as Identifier.
                                    string StringChange = await new MemberService().GetMemberModifiedStringField(clientData.ShooterAccountId);

                                    remoteMemberLastSync = DateChange.ToDateTime();

                                    // Example: client 10:00 and server 12:00 give
                                    // NEEDSREMOTEUPDATE because the server copy is newer. Client
                                    // 12:00 and server 10:00 give NEEDSLOCALUPDATE. Equal times
                                    // give EXISTING.
                                    if (clientLastSync == remoteMemberLastSync)
                                    {
                                        response.Status = RequestDeltaSyncClientStatus.EXISTING;
                                    }
                                    else if (remoteMemberLastSync > clientLastSync)
                                    {
                                        response.Status = RequestDeltaSyncClientStatus.NEEDSREMOTEUPDATE;
                                    }
                                    else if (remoteMemberLastSync < clientLastSync)
                                    {
                                        response.Status = RequestDeltaSyncClientStatus.NEEDSLOCALUPDATE;
                                    }
                                    else
                                        response.Status = RequestDeltaSyncClientStatus.EXISTING;
                                    HelperFunctions.Logging.Log($"Date: {response.Status}");
                                    response.Identifier = StringChange;
                                }
                                data.Add(response);
                            }
                            // An empty incoming list produces no responses and is sent as
                            // "failed".
                            if (data.Count != 0)
                            {
                                result = data.SerializeToString();
                            }
                            else
                            {
                                result = "failed";
                            }

                            if (!IsServerRequest)
                            {
                                ProgressPercentage(50, ProviderDeltaSyncServer.DeltaSyncClients.FirstOrDefault(e => e.UniqueIdentifierSessionClient == Custiden));

                                HelperFunctions.Logging.Log($"Writing AES key...");

                                await createinitdata.TcpClient.Client.SendAsync(
                                    Encoding.UTF8.GetBytes(DeltaSyncKeyWrapper.DoEncrypt(createinitdata.PublicRsaKey, createinitdata.AesKey.SerializeToString(), createinitdata)), SocketFlags.None);
                                HelperFunctions.Logging.Log($"Written AES key");

                                await createinitdata.TcpClient.Client.ReceiveAsync(new ArraySegment<byte>(new byte[4]), SocketFlags.None);

                                await createinitdata.TcpClient.Client.SendAsync(
                                   Encoding.UTF8.GetBytes(result.DoEncrypt(createinitdata)), SocketFlags.None);

                                HelperFunctions.Logging.Log($"Written {result.Trim().Length}");
                            }
                        }

                        break;
                    }
                // Variant limited to members changed in the last week. It holds
                // TcpListenerPage.ServerCanSynchronize false while it runs, and the finally
                // restores it even when an exception escapes.
                case "GetMemberMultipleChangedDatesLastWeek":
                    {
                        if (createinitdata.RequestData != null)
                        {
                            // Cleared before the try, so the finally below puts it back on every
                            // path out of this branch.
                            TcpListenerPage.ServerCanSynchronize = false;
                            try
                            {

                            List<MemberChangedDateResponse> data = new();

                            HelperFunctions.Logging.Log($"Creating DeltaSync");
                            // Deserialized with DeserializeTo's default options, not the
                            // case-insensitive options of the first branch.
                            List<ShooterDataModel> shooterDataModels = StringCipher.Decrypt(createinitdata.RequestData).DeserializeTo<List<ShooterDataModel>>();
                            DeltaSyncBroadcastClient client = ProviderDeltaSyncServer.DeltaSyncClients.FirstOrDefault(e => e.UniqueIdentifierSessionClient == Custiden);

                            foreach (ShooterDataModel clientData in shooterDataModels)
                            {
                                if (client != null)
                                    ProgressPercentage(Math.Round(((double)++count / shooterDataModels.Count) * 100, 0), client);
                                // Members with a DateChange are answered only when that date falls
                                // within the last seven days, and older ones get no entry at all.
                                // Members without a DateChange are always answered.
                                if (clientData.DateChange != null)
                                {
                                    DateTime clientLastSync = clientData.DateChange.ToDateTime();

                                    // Example: a DateChange 3 days ago plus 7 days lands 4 days
                                    // ahead, which is at or after now, so the member is answered.
                                    // One 10 days ago lands 3 days in the past and is skipped.
                                    if (clientLastSync == null || (clientLastSync + TimeSpan.FromDays(7)) >= DateTime.Now)
                                    {
                                        HelperFunctions.Logging.Log($"Transfering changed dates of {clientData.ShooterMzNumber} ({clientData.Firstname} {clientData.Lastname})");

                                        // The result is split into the server's change date string
                                        // and also read for McdNumberRetrieved further down.
                                        var member = await new MemberService().GetSelectedMemberChangedDateAsync(clientData.ShooterAccountId);
                                        var (_, date) = member;

                                        MemberChangedDateResponse response = new();
                                        response.ShooterMzNumber = clientData.ShooterMzNumber;
                                        // The same fixed string as in GetMemberChangedDates marks
                                        // a member missing on the server.
                                        if (date == "01-01-2000 00:00:00")
                                        {
                                            response.Status = RequestDeltaSyncClientStatus.NONEXISTENTREMOTE;
                                        }
                                        else
                                        {
                                            DateTime remoteMemberLastSync;
                                            string DateChange = date;

                                            remoteMemberLastSync = DateChange.ToDateTime();

                                            // When the server copy is newer, only Identifier is
                                            // filled, and Status keeps the default of
                                            // MemberChangedDateResponse, which the log line
                                            // prints. Otherwise, including equal dates, the status
                                            // is EXISTING.
                                            if (clientLastSync < remoteMemberLastSync)
                                            {
                                                response.Identifier = await new MemberService().GetMemberModifiedStringField(clientData.ShooterAccountId);
                                                HelperFunctions.Logging.Log($"Date: {response.Status}");
                                            }
                                            else
                                                response.Status = RequestDeltaSyncClientStatus.EXISTING;
                                            
                                            // McdNumberRetrieved is copied for every member the
                                            // server has, in both date outcomes.
                                            response.RetrievedFromServer = member.McdNumberRetrieved ?? null;
                                        }
                                        data.Add(response);
                                    }
                                }
                                else
                                {
                                    // With no client date to compare, every member the server has
                                    // gets its Identifier and McdNumberRetrieved, and Status stays
                                    // at its default.
                                    HelperFunctions.Logging.Log($"Transfering changed dates of {clientData.ShooterMzNumber} ({clientData.Firstname} {clientData.Lastname})");
                                    var member = await new MemberService().GetSelectedMemberChangedDateAsync(clientData.ShooterAccountId);
                                    var (_, date) = member;

                                    MemberChangedDateResponse response = new();
                                    response.ShooterMzNumber = clientData.ShooterMzNumber;
                                    if (date == "01-01-2000 00:00:00")
                                    {
                                        response.Status = RequestDeltaSyncClientStatus.NONEXISTENTREMOTE;
                                    }
                                    else
                                    {
                                        DateTime remoteMemberLastSync;
                                        string DateChange = date;

                                        remoteMemberLastSync = DateChange.ToDateTime();
                                        response.Identifier = await new MemberService().GetMemberModifiedStringField(clientData.ShooterAccountId);
                                        HelperFunctions.Logging.Log($"Date: {response.Status}");
                                        response.RetrievedFromServer = member.McdNumberRetrieved ?? null;
                                    }
                                    data.Add(response);
                                }
                                // 20 ms pause per member. For example, 100 members add at least 2
                                // seconds.
                                await Task.Delay(20);
                            }

                            // If every dated member is older than a week and none is undated,
                            // nothing was collected and "failed" is sent.
                            if (data.Count != 0)
                            {                                
                                result = data.SerializeToString();
                            }
                            else
                            {
                                result = "failed";
                            }

                            if (!IsServerRequest)
                            {
                                // 95 once the payload is ready. The 99 after sending can go to a
                                // null client, which the helper absorbs.
                                if(client is not null)
                                    ProgressPercentage(95, client);

                                HelperFunctions.Logging.Log($"Writing AES key...");

                                await createinitdata.TcpClient.Client.SendAsync(
                                    Encoding.UTF8.GetBytes(DeltaSyncKeyWrapper.DoEncrypt(createinitdata.PublicRsaKey, createinitdata.AesKey.SerializeToString(), createinitdata)), SocketFlags.None);
                                HelperFunctions.Logging.Log($"Written AES key");

                                await createinitdata.TcpClient.Client.ReceiveAsync(new ArraySegment<byte>(new byte[4]), SocketFlags.None);

                                await createinitdata.TcpClient.Client.SendAsync(
                                   Encoding.UTF8.GetBytes(result.DoEncrypt(createinitdata)), SocketFlags.None);

                                ProgressPercentage(99, client);

                                if (client is not null)
                                {
                                    try
                                    {
                                        // Removes the listener from the shared list once the
                                        // payload is sent. A removal failure is logged and the
                                        // branch continues.
                                        ProviderDeltaSyncServer.DeltaSyncClients.Remove(client);
                                    }
                                    catch(Exception ex) 
                                    {
                                        HelperFunctions.Logging.Log($"Failed to remove client {ex.ToString()}s");
                                    }

                                    // The final 100 still goes to the removed client object
                                    // directly.
                                    ProgressPercentage(100, client);
                                }


                                HelperFunctions.Logging.Log($"Written {result.Trim().Length}");
                                // Set here on success and again in the finally, which also covers
                                // exceptions.
                                TcpListenerPage.ServerCanSynchronize = true;
                            }
                            }
                            finally
                            {
                                TcpListenerPage.ServerCanSynchronize = true;
                            }
                        }

                        break;
                    }
                // RequestData only needs to be non-null, and its content is never read. All status
                // types are returned with their images.
                case "GetAttendanceStatusTypesHistory":
                    {
                        if (createinitdata.RequestData != null)
                        {
                            var AttendanceStatusTypes = await new AttendanceStatusTypeService().GetAll();

                            if (AttendanceStatusTypes is not null)
                            {
                                foreach (var attendance in AttendanceStatusTypes)
                                {
                                    // Image files are inlined as base64 in ImageById. A missing
                                    // file makes ReadAllBytes throw, which escapes to the outer
                                    // catch and returns "failed" with nothing sent. If GetAll
                                    // returns null, nothing is sent either.
                                    if (!string.IsNullOrEmpty(attendance.ImageUrl) && !Directory.Exists(attendance.ImageUrl))
                                    {
                                        attendance.ImageById = Convert.ToBase64String(File.ReadAllBytes(attendance.ImageUrl));
                                    }
                                }

                                if (AttendanceStatusTypes.Count != 0)
                                {
                                    result = AttendanceStatusTypes.SerializeToString();
                                }
                                else
                                {
                                    result = "failed";
                                }

                                if (!IsServerRequest)
                                {
                                    ProgressPercentage(50, ProviderDeltaSyncServer.DeltaSyncClients.FirstOrDefault(e => e.UniqueIdentifierSessionClient == Custiden));

                                    HelperFunctions.Logging.Log($"Writing AES key...");

                                    await createinitdata.TcpClient.Client.SendAsync(
                                        Encoding.UTF8.GetBytes(DeltaSyncKeyWrapper.DoEncrypt(createinitdata.PublicRsaKey, createinitdata.AesKey.SerializeToString(), createinitdata)), SocketFlags.None);
                                    HelperFunctions.Logging.Log($"Written AES key");

                                    await createinitdata.TcpClient.Client.ReceiveAsync(new ArraySegment<byte>(new byte[4]), SocketFlags.None);

                                    await createinitdata.TcpClient.Client.SendAsync(
                                       Encoding.UTF8.GetBytes(result.DoEncrypt(createinitdata)), SocketFlags.None);

                                    HelperFunctions.Logging.Log($"Written {result.Trim().Length}");
                                }
                            }
                        }

                        break;
                    }

                // RequestData decrypts to a semicolon-separated id list. For example, "12;40"
                // gives two lookups through GetSelectedShooter.
                case "GetClientIdRfidData":
                    {
                        if (createinitdata.RequestData != null)
                        {
                            HelperFunctions.Logging.Log("Creating DeltaSync");

                            string[] ClientIds = StringCipher.Decrypt(createinitdata.RequestData).Split(";");

                            HelperFunctions.Logging.Log($"Deserialized {ClientIds.Length} clients.");

                            NetworkStream stream = null;

                            stream = new NetworkStreamBuffered(createinitdata.TcpClient.GetStream(), true);

                            HelperFunctions.Logging.Log("Creating third party");

                            // Members are gathered as in the full sync, but without email data or
                            // attendances.
                            List<ShooterDataModel> responseClients = new();
                            foreach (var id in ClientIds)
                            {
                                // Each id has its own try. A non-numeric id or a failing read is
                                // dropped by the empty catch, and the loop continues.
                                try
                                {
                                    HelperFunctions.Logging.Log($"Collecting Info for {id}");

                                    ShooterDataModel foundClient = await new MemberService().GetSelectedShooter(id.ToInt32());

                                    HelperFunctions.Logging.Log($"Found third party");

                                    if (foundClient != null)
                                    {
                                        // Directory.Exists returns false for null, so a null path
                                        // reaches the else through the null test. An empty string
                                        // passes both tests, and ReadAllBytes then throws, which
                                        // drops that member through the catch below.
                                        if (!Directory.Exists(foundClient.OriginalProfilePhotoUrl) && foundClient.OriginalProfilePhotoUrl is not null)
                                        {
                                            foundClient.OriginalProfilePhotoById = Convert.ToBase64String(File.ReadAllBytes(foundClient.OriginalProfilePhotoUrl));

                                            foundClient.OriginalProfilePhotoUrl = Path.GetFileName(foundClient.OriginalProfilePhotoUrl);
                                        }
                                        else
                                            foundClient.OriginalProfilePhotoUrl = null;

                                        if (!string.IsNullOrEmpty(foundClient.ProfilePhotoUrl) && !Directory.Exists(foundClient.ProfilePhotoUrl))
                                            foundClient.ProfilePhotoById = Convert.ToBase64String(File.ReadAllBytes(foundClient.ProfilePhotoUrl));
                                        else
                                            foundClient.ProfilePhotoUrl = null;

                                        // Same per-member lookup of the custom category setting as
                                        // in the full sync. Each name in the semicolon list gives
                                        // one GetMemberFileData call.
                                        var docSubFolders = new DatabaseContext().GeneralSettings.FirstOrDefault(e => e.SettingName == "GeneralMemberCustomCategoryName");

                                        if (docSubFolders?.SettingValue is not null)
                                        {
                                            var categorieSplitted = docSubFolders.SettingValue.Split(";").ToList();
                                            foundClient.ShooterFileData = new List<MemberFileData>();
                                            foreach (var categorieSplit in categorieSplitted)
                                                foundClient.ShooterFileData.AddRange(await new MemberService().GetMemberFileData(categorieSplit, foundClient.ShooterAccountId, true));
                                        }

                                        HelperFunctions.Logging.Log($"Adding collected data");

                                        responseClients.Add(foundClient);
                                    }
                                }
                                catch
                                {

                                }
                            }

                            // Always sent, even when no id matched, as an object whose
                            // OriginalData is empty. This branch never sends "failed".
                            result = new { OriginalData = responseClients, NewData = new List<ShooterDataModel>() }.SerializeToString();

                            if (!IsServerRequest)
                            {

                                HelperFunctions.Logging.Log($"Writing AES key...");

                                await createinitdata.TcpClient.Client.SendAsync(
                                    Encoding.UTF8.GetBytes(DeltaSyncKeyWrapper.DoEncrypt(createinitdata.PublicRsaKey, createinitdata.AesKey.SerializeToString(), createinitdata)), SocketFlags.None);
                                HelperFunctions.Logging.Log($"Written AES key");

                                await createinitdata.TcpClient.Client.ReceiveAsync(new ArraySegment<byte>(new byte[4]), SocketFlags.None);

                                await createinitdata.TcpClient.Client.SendAsync(
                                   Encoding.UTF8.GetBytes(result.DoEncrypt(createinitdata)), SocketFlags.None);

                                HelperFunctions.Logging.Log($"Written {result.Trim().Length}");
                            }
                        }

                        break;
                    }
            }

            return temp;
        }
        catch (Exception ex)
        {
            // The logging task is started and GetAwaiter is called without waiting, so the method
            // returns "failed" without waiting for the log. If the exception came after the key
            // was sent, the client has already received part of the exchange.
            ErrorLogging.LogExceptionAsync(new BrivevioException(ex), AppIdentifiers.ZaldaVexAdmin).GetAwaiter();
        }
        return "failed";
    }
}
